/*
 * An asset that holds a string-keyed dictionary of sprites.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;


namespace AdComm
{
    public class MedalSpriteData : BaseScriptableObject
    {
        public Dictionary<string, Sprite> Sprites;
    }
}
