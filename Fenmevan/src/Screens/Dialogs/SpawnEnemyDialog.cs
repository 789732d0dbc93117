/*
 * Offers a scrollable list with one button for each PcNames enum member. After an OK/Cancel
 * confirmation on the parent, it sends a spawn request naming the chosen member through
 * FenmevanClient.Channel. LoadDialog rebuilds the controls each time Show runs. Cancel or Escape
 * sets a Cancel result, then hides and removes the dialog. A declined confirmation shows the list
 * again.
 */
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.Input.InputListeners;
using Fenmevan.Network;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using System;
using Fenmevan.WorldContent;

namespace Fenmevan.Screens.Dialogs
{
    public class SpawnEnemyDialog : DialogScreen
    {
        public SpawnEnemyDialog() { }

        private void LoadDialog()
        {
            SliderPanel scrollPanel = new SliderPanel
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Orientation = Orientation.Vertical,
                Size = new MonoGame.Extended.Size(250, GameConfig.GuiHeight - 150),
                Name = "ScrollPanel"
            };

            // Each enum value gets one button, and its label comes from ToString, so the member
            // name is both what the user sees and what is later sent in the packet.
            foreach (PcNames cr in Enum.GetValues(typeof(PcNames)))
            {
                scrollPanel.Items.Add(Skin.Default.Create<Button>("square-button", c =>
                {
                    c.Text = cr.ToString();
                    c.Size = new MonoGame.Extended.Size(240, 48);
                    c.Clicked += (sender, args) => MonsterSelected(sender, args);
                }));
            }

            StackPanel crBack = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Items =
                {
                    Skin.Default.Create<Label>("white-label", c =>
                     {
                         c.Text = "Spawn Mob";
                         c.HorizontalTextAlignment = HorizontalAlignment.Centre;
                         c.Height = 50;
                     }),
                    scrollPanel,
                    Skin.Default.Create<Button>("square-button", c =>
                    {
                        c.Text = "Cancel";
                        c.Size = new MonoGame.Extended.Size(80, 48);
                        c.Clicked += (sender, args) => Cancel();
                    })
                }
            };

            Content = Skin.Default.Create<StackPanel>("dialog", c =>
            {
                c.Items.Add(crBack);

            });
        }

        public override void Show()
        {
            LoadDialog();
            base.Show();
        }

        private void Cancel()
        {
            DialogResult = DialogResult.Cancel;
            Hide();
            if (Parent != null)
                Parent.Screens.Remove(this);
        }

        /// <summary>
        /// Clicks made while the panel is sliding are dropped, so scrolling does not trigger a
        /// spawn prompt.
        /// </summary>
        private async void MonsterSelected(object sender, System.EventArgs e)
        {
            SliderPanel scrollPanel = FindControl<SliderPanel>("ScrollPanel");
            if (scrollPanel.IsSliding)
                return;

            Button btn = (Button)sender;
            string monsterName = btn.Text;

            // No packet is sent until the parent's confirmation returns OK.
            if(await Parent.ShowDialog("Spawn " + monsterName + "?", DialogType.OK_Cancel) == DialogResult.OK)
            {
                // Builds a request with the C2S_GM_SpawnEnemy_Req id and the member name written
                // by PutString with 12 as its second argument, which is the only payload added
                // here.
                Packet packet = new Packet((short)ClientPackets.C2S_GM_SpawnEnemy_Req);
                packet.PutString(monsterName, 12);
                FenmevanClient.Channel.SendPacket(packet);

                // The result is set to OK only after the packet has been handed to the channel.
                DialogResult = DialogResult.OK;
                Hide();
            }
            else Show();
        }

        public override void OnKeyPressed(KeyboardEventArgs e)
        {
            if (e.Key == Microsoft.Xna.Framework.Input.Keys.Escape)
                Cancel();
        }
    }
}
