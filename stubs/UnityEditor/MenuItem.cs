// Part of the stand-in for the Unity editor: the menu attribute of editor scripts (no menu here).
using System;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class MenuItem : Attribute
    {
        public MenuItem(string itemName) { menuItem = itemName; }

        public string menuItem { get; private set; }
    }
}
