/*
 * Two policy kinds, Rules and Privacy, with Rules as the zero value.
 */
using MonoGame.Extended.Gui;
using MonoGame.Extended.Gui.Controls;
using MonoGame.Extended.ViewportAdapters;
using Microsoft.Xna.Framework;
using Fenmevan.Database;

namespace Fenmevan.Gui.Dialogs
{
	public enum Policy
	{
		Rules,
		Privacy
	}
}
