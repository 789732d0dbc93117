/*
 * Pairs a light type with a size; MapRenderer keys these by tile global id.
 */
using Fenmevan.Utils.Const;
using Microsoft.Xna.Framework;

namespace Fenmevan.Map {
	public struct MapLight {
		public LightType Name;
		public int Size;

		public MapLight(LightType name, int size) {
			Name = name;
			Size = size;
		}
	}
}
