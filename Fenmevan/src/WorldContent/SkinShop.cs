/*
 * Shop data records. SkinTypes describes one purchasable hero appearance part with its price,
 * ownership and coloring rules. Purchase records one transaction, and after construction only its
 * consumed and refunded flags can change.
 */
using Fenmevan.Database;
using Fenmevan.Utils.Const;
using System;

namespace Fenmevan.WorldContent
{
	public class SkinTypes
	{
		public PurchaseIndex Id { get; set; }
		public int Location { get; set; }
		public Gender Gender { get; set; }
		public HeroPartIndex Part { get; set; }
		public bool Purchased { get; set; }
		public short Price { get; set; }
		public bool CanColor { get; internal set; }
		public bool OverFront { get; set; }
		public bool UnderHair { get; set; }
		public SkinShop SkinShop { get; set; }

		/// <summary>
		/// location arrives as a short and is stored widened to int.
		/// </summary>
		public SkinTypes(PurchaseIndex index, short location, Gender gender, HeroPartIndex part, short price, bool purchased = false)
		{
			this.Id = index;
			this.Location = location;
			this.Gender = gender;
			this.Part = part;
			this.Price = price;
			this.Purchased = purchased;
			// Accessory and Body parts cannot be recolored, and every other part can.
			if (part == HeroPartIndex.Accessory || part == HeroPartIndex.Body)
				CanColor = false;
			else
				CanColor = true;
		}
	}

	public class Purchase
	{
		public long Id { get; }
		public DateTime Date { get; }
		public PurchaseIndex Index { get; }
		public short Quantity { get; }
		public short Price { get; }
		public bool Consumed { get; set; }
		public bool Refunded { get; set; }

		public Purchase(long id, long date, PurchaseIndex index, short quantity, short price, bool consumed, bool refunded)
		{
			this.Id = id;
			// The long is taken as DateTime ticks of 100 nanoseconds each, and the resulting Kind
			// is Unspecified.
			this.Date = new DateTime(date);
			this.Index = index;
			this.Quantity = quantity;
			this.Price = price;
			this.Consumed = consumed;
			this.Refunded = refunded;
		}
	}
}
