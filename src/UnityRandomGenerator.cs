/*
 * Supplies IRandomGenerator from Unity's global random state; GetInt excludes upper.
 */
using UnityEngine;

public class UnityRandomGenerator : IRandomGenerator {
    public float GetFloat() {
        return UnityEngine.Random.value;
    }

    public int GetInt(int lower, int upper) {
        return UnityEngine.Random.Range(lower, upper);
    }    
}
