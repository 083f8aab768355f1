/*
 * Destroys itself when the outro ends, without unregistering.
 */
using UnityEngine;
using AdComm;

public class TintModal : ModalBase
{
    public override void OnOutroFinished()
    {
        Destroy(gameObject);
    }
}
