/*
 * Keeps a list of captioned items, each with an ID, and a selected index. NextItem and PrevItem
 * move the selection with wraparound, and Action passes the selected item's caption and ID to
 * every registered callback. When currentSubMenu is set, all three calls are forwarded to that
 * submenu instead of this menu. The selection starts at -1, so nothing moves or fires until
 * SelectedIndex is given a valid value.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using TorlaVex.Misc;
using Crawlers.Graphics;
using TorlaVex;
using Microsoft.Xna.Framework.Graphics;
using TalteNia;
using Microsoft.Xna.Framework.Audio;
using System;

namespace Crawlers.UI
{
	class SequentialMenu
	{
		public delegate void MenuCallBack(string caption, int id);

		public class MenuItem
		{
			SequentialMenu menu;
			string caption;
			int id;
		
			public MenuItem(SequentialMenu menu, string caption, int id)
			{
				this.menu = menu;
				this.caption = caption;
				this.id = id;
			}
		
			public string Caption
			{
				get { return caption; }
				set { caption = value; }
			}
			
			public int ID
			{
				get { return id; }
			}

		}

		protected GameWorld world;
		protected List<MenuItem> menuItems;
		protected List<MenuCallBack> callBacks;
		private Cue menuSelectCue;
		private Cue menuMoveCue;
		/// <summary>
		/// -1 means nothing is selected; in that state NextItem, PrevItem and Action do nothing.
		/// </summary>
		protected int selectedIndex = -1;
		/// <summary>
		/// A value of 0 or more diverts navigation and Action to subMenus at that index.
		/// </summary>
		protected int currentSubMenu = -1;
		protected List<SequentialMenu> subMenus = new List<SequentialMenu>();

		public SequentialMenu(GameWorld world)
		{
			this.world = world;
			menuItems = new List<MenuItem>();
            callBacks = new List<MenuCallBack>();
        }

		public void Action()
		{
			if (currentSubMenu >= 0)
			{
				subMenus[currentSubMenu].Action();
				return;
			}

			if (selectedIndex >= 0)
			{
				world.SoundSystem.PlayCue(ref menuSelectCue);
				MenuItem item = menuItems[selectedIndex];
				
				// Callbacks run in the order they were added, and each one receives the same
				// caption and ID.
				foreach (MenuCallBack callback in callBacks)
				{
					callback(item.Caption, item.ID);
				}
			}
		}

		public void NextItem()
		{
			if (currentSubMenu >= 0)
			{
				subMenus[currentSubMenu].NextItem();
				return;
			}

			if (selectedIndex >= 0)
			{
				world.SoundSystem.PlayCue(ref menuMoveCue);
				// Wraps forward; with three items, index 2 moves to 0.
				selectedIndex = (selectedIndex + 1) % menuItems.Count;
			}
		}

		public void PrevItem()
		{
			if (currentSubMenu >= 0)
			{
				subMenus[currentSubMenu].PrevItem();
				return;
			}

			if (selectedIndex >= 0)
			{
				world.SoundSystem.PlayCue(ref menuMoveCue);
				// Wraps backward; with three items, index 0 moves to 2.
				selectedIndex = selectedIndex <= 0 ? selectedIndex = menuItems.Count - 1
							: selectedIndex - 1;
            }
		}

		public virtual void Draw()
		{

		}

		public void AddCallBack(MenuCallBack callback)
		{
			callBacks.Add(callback);
		}

		public void AddItem(string caption, int id)
		{
			MenuItem newItem = new MenuItem(this, caption, id);
			menuItems.Add(newItem);
		}

		public List<MenuItem> Items
		{
			get { return menuItems; }
		}

		public int SelectedIndex
		{
			get { return selectedIndex; }
			set
			{
				// Out-of-range values, including -1, are silently ignored, so the selection cannot
				// be cleared through this property.
				if (value >= 0 && value < menuItems.Count)
					selectedIndex = value;
			}
		}
	}
}
