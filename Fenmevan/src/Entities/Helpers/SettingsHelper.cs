using Microsoft.Xna.Framework.Input;
using MonoGame.Extended.Input;
using Fenmevan.Gui;

using Fenmevan.Network;
using Fenmevan.WorldContent;




namespace Fenmevan.Entities.Helpers
{
	/// <summary>
	/// Helper class to manipulate settings.
	/// </summary>
	public class SettingsHelper
	{


		/// <summary>
		/// Build the packet holding the player's settings and quick items.
		/// </summary>
		public static Packet BuildSettingsPacket(FenmevanGame game)
		{
			//Build settings packet.
			Packet packet = new Packet((short)3129);



			// Settings go first as one byte each, before the quick-bar count, so the reader must
			// take them in this order.
			packet.PutByte((byte)Account.Instance.Player.Settings.PvPMode);
			packet.PutByte((byte)Account.Instance.Player.Settings.Scaling);

			// The slot count is a single byte, so a quick bar longer than 255 slots would wrap
			// around.
			packet.PutByte((byte)game.GameControls.QuickItems.Length);
			for (int i = 0; i < game.GameControls.QuickItems.Length; i++)
			{
				var quickInfo = game.GameControls.QuickItems[i];
				// Every slot writes a type byte followed by a four-byte id, so the packet size is
				// fixed at 3 + 5 × slots.
				if (quickInfo is Item)
				{
					packet.PutByte(0); //item
					packet.PutInt(quickInfo.Id);
				}
				else if (quickInfo is global::MonoGame.Extended.Gui.Screen)
				{
					packet.PutByte(1); //screen
					// The screen id is cut to a byte before being written as an int, so ids above
					// 255 lose their high bits.
					packet.PutInt((byte)quickInfo.Id);

				}
				else if (quickInfo is Ability)
				{
					packet.PutByte((byte)3); //skill
					packet.PutInt(quickInfo.Id);
				}
				else
				{
					// An empty or unknown slot is written as type 0 with id 0, and the reader has
					// to tell that apart from a real item.
					packet.PutByte(0);
					packet.PutInt(0);
				}

			}




			return packet;
		}

	}
}
