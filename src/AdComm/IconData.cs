/*
 * Maps string keys to a pair of sprites, one small and one large, on a BaseData asset that also
 * carries a Name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AdComm
{
    public class IconData : BaseData
    {
        public class IconContainer
        {
            public Sprite SmallSprite;
            public Sprite LargeSprite;
        }
        
        public Dictionary<string, IconContainer> Icons;
        
    }
}
