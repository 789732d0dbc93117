// Stand-in for MonoGame-Android's part of the activity: AndroidGameActivity, the activity a game runs
// in, and Game.Activity, through which the game reaches it. DesktopGL stands in for the rest.
using Android.App;
using Android.OS;

namespace Microsoft.Xna.Framework
{
    public class AndroidGameActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            Game.Activity = this;
            base.OnCreate(savedInstanceState);
        }
    }

    public static class GameActivity
    {
        private static AndroidGameActivity _activity;

        extension(Game)
        {
            public static AndroidGameActivity Activity
            {
                get { return _activity; }
                set { _activity = value; }
            }
        }
    }
}
