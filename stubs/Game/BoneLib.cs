// Stand-in for the BoneLib mod: the local player's rig, and BoneMenu, the in-game menu of pages and
// elements. The example host prints the open page and presses its elements as typed.
using System;
using System.Collections.Generic;
using Il2CppSLZ.Marrow;
using UnityEngine;

namespace BoneLib
{
    public static class Player
    {
        /// <summary>The local player's rig, set by the host.</summary>
        public static RigManager RigManager { get; set; }
    }
}

namespace BoneLib.BoneMenu
{
    public class Element(string name)
    {
        public string Name => name;

        /// <summary>What the player's hand does to the element; step is +1 or -1 where it counts.</summary>
        public virtual void Press(int step = 1) { }

        public override string ToString() => name;
    }

    public class FunctionElement(string name, Action action) : Element(name)
    {
        public override void Press(int step = 1) => action();
    }

    public class BoolElement(string name, bool value, Action<bool> callback) : Element(name)
    {
        public bool Value { get; private set; } = value;

        public override void Press(int step = 1) => callback(Value = !Value);

        public override string ToString() => $"{Name}: {Value}";
    }

    public class IntElement(string name, int value, int increment, int min, int max, Action<int> callback) : Element(name)
    {
        public int Value { get; private set; } = value;

        public override void Press(int step = 1) => callback(Value = Math.Clamp(Value + step * increment, min, max));

        public override string ToString() => $"{Name}: {Value}";
    }

    public class PageLinkElement(Page page) : Element(page.Name)
    {
        public override void Press(int step = 1) => Menu.OpenPage(page);

        public override string ToString() => Name + " >";
    }

    /// <summary>A page of elements; colours are taken and not drawn.</summary>
    public class Page(string name, Page parent = null)
    {
        public static Page Root { get; } = new("BoneMenu");

        public string Name => name;
        public Page Parent => parent;
        public List<Element> Elements { get; } = new();

        public Page CreatePage(string pageName, Color color)
        {
            var page = new Page(pageName, this);
            Elements.Add(new PageLinkElement(page));
            return page;
        }

        public void CreateFunction(string elementName, Color color, Action action)
            => Elements.Add(new FunctionElement(elementName, action));

        public void CreateBool(string elementName, Color color, bool value, Action<bool> callback)
            => Elements.Add(new BoolElement(elementName, value, callback));

        public void CreateInt(string elementName, Color color, int value, int increment, int min, int max, Action<int> callback)
            => Elements.Add(new IntElement(elementName, value, increment, min, max, callback));

        public void RemoveAll() => Elements.Clear();
    }

    public static class Menu
    {
        public static Page CurrentPage { get; private set; } = Page.Root;

        public static void OpenPage(Page page) => CurrentPage = page;
    }
}
