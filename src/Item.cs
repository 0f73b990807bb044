/*
 * Serializable record for one item, filled in by TutorialScene.Item.
 */
using UnityEngine;

namespace Classes
{
    [System.Serializable]
    public class Item
    {
        public string ID;
        public string ItemName;
        public Sprite ItemIcon;
    }
}
