using MonoGame.Extended.Entities;
using MonoGame.Extended.Gui;
using Microsoft.Xna.Framework;
using Fenmevan.Gui.Dialogs;
using Fenmevan.Network;
using Fenmevan.Screens.Dialogs;
using Fenmevan.Utils.Const;
using MonoGame.Extended.TextureAtlases;

namespace Fenmevan.WorldContent
{
	/// <summary>
	/// A loot pile on the map, drawn with the icon of its first item. A click opens the pile on
	/// the server and lets the player pick what to take.
	/// </summary>
	public class Loot : IInteresting, IAppearance, IHandle
	{
		#region privs
		private Game _game;
		#endregion
		#region IAppearance
		public int Handle { get; set; }
		public Vector2 Position { get; set; }
		public byte Z { get; set; }
		public Color Color { get; set; }
		public float Depth { get; set; }
		public float Rotation { get; set; }
		public Vector2 Scale { get; set; }

		public Vector2 Offset { get; set; }

		public string Name { get; set; }

		public Entity Entity { get; set; }

		public bool IsSelectable { get; }

		public bool CanDestroy { get; set; }

		public EntityType EntityType { get; set; }

		public int LightRadius { get; set; }
		#endregion

		public Item[] Items { get; private set; }

		public Vector2 GetPosition()
		{
			return this.Position;
		}

		public TextureRegion2D GetImage()
		{
			// An empty pile, or an item missing from the atlas, is drawn as nothing.
			TextureRegion2D result;
			try
			{
				result = Items.Length > 0 ? Items[0].GetImage() : null;
			}
			catch
			{
				result = null;
			}
			return result;
		}

		public TextureRegion2D GetRegion(int index)
		{
			return GameConfig.Atlas.GetRegion(index);
		}

		public Rectangle GetBounds(bool finite)
		{
			return new Rectangle((int)Position.X, (int)Position.Y, 20, 20);
		}

		#region Construction
		public Loot(int handle, int x, int y, Item[] items, Game game)
		{
			this._game = game;
			this.EntityType = EntityType.Loot;
			this.Color = Color.White;
			this.Items = items;
			this.Scale = Vector2.One;
			this.Handle = handle;
			// Below the traps and bombs at 0.95, so those are drawn over a pile.
			this.Depth = 0.96f;
			this.Rotation = 0;
			this.Name = "Loot";
			// Selectable, so a click near the player picks the pile (HandleManager).
			this.IsSelectable = true;
			this.Position = new Vector2(x, y);
			this.Offset = Vector2.Zero;
		}
		#endregion

		public void Update(byte size, byte color)
		{
			this.Scale = new Vector2(size, size);
		}

		public bool Update(GameTime gameTime)
		{
			return false;
		}

		#region IActions
		/// <summary>
		/// OK sends only the chosen items; the pile itself keeps all of them until the server
		/// removes or replaces it. Any other result closes the pile.
		/// </summary>
		public async void HandleClick()
		{
			var guiSystem = _game.Services.GetService<GuiSystem>();
			CharacterSend.CP_OPEN_LOOT(this);
			var dialog = new LootDialog(this, _game);
			guiSystem.Screens.Add(dialog);
			if (await dialog.ShowDialog() == DialogResult.OK)
			{
				var taken = (Loot)MemberwiseClone();
				taken.Items = dialog.SelectedItems.ToArray();
				CharacterSend.CP_LOOT_ITEMS(taken);
			}
			else
				CharacterSend.CP_CLOSE_LOOT(this);
			guiSystem.Screens.Remove(dialog);
		}
		#endregion
	}
}
