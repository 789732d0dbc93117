/*
 * Scatters animations over a 12 by 12 block of cells around a point, keeping each cell on a coin
 * flip from a seeded System.Random. GetAnimation places copies of the given data at pixel offsets
 * from the character. CreateWarning places "target" markers over the same block in cell units
 * scaled by 20. Both seed from the cell coordinates and add the player's RandomSeed when the map
 * id is 1001 to 1999 and Party.PartyId is 0, so identical inputs reproduce the same pattern.
 */
using Microsoft.Xna.Framework;
using Fenmevan.Entities.Components;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Utils.Const.AnimationClasses
{
    class Random36 : IAnimationPattern
    {
        public AnimationPatternId Id
        {
            get { return AnimationPatternId.Random36; }
        }

        public Animations.AnimationData[] GetAnimation(Animations.AnimationData data)
        {
            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();

            System.Random rand = null;

            // Dividing the position by 20 and truncating gives cell indices, so (45, 130) yields a
            // seed of 2 + 6 = 8 before the optional RandomSeed. When Character.Position is
            // startPos times 20, this seed and the loop order equal those in CreateWarning, so
            // both pick the same cells. Keep the loops and the Next calls in the same order in
            // both methods.
            if (Account.Instance.Player.MapId > 1000 && Account.Instance.Player.MapId < 2000 && Account.Instance.Player.Party.PartyId == 0)
                rand = new System.Random((int)(data.Character.Position.X / 20) + (int)(data.Character.Position.Y / 20) + Account.Instance.Player.RandomSeed);
            else
                rand = new System.Random((int)(data.Character.Position.X / 20) + (int)(data.Character.Position.Y / 20));
            

            // i runs from -5 to 6 and j from -6 to 5, giving 144 candidates. Each one consumes
            // exactly one Next value, in this order.
            for (int i = -5; i < 7; i++)
            {
                for (int j = -6; j < 6; j++)
                {
                    // pos2 is declared inside the loop, so each lambda captures its own value and
                    // not the last one.
                    Vector2 pos2 = new Vector2(data.Character.Position.X + i * 20, data.Character.Position.Y + j * 20);
                    if (rand.Next() % 2 == 0)
                    {
                        Animations.AnimationData animation = data.Copy();

                        animation.Position = () => { return pos2; };
                        animation.Depth = .9f;
                        animation.Pattern = this.Id;
                        animations.Add(animation);
                    }
                }
            }

            return animations.ToArray();
        }

        public Animations.AnimationData[] CreateWarning(Position startPos, Position endPos)
        {

            List<Animations.AnimationData> animations = new List<Animations.AnimationData>();

            System.Random rand = new System.Random();

            // This uses the same seeding rule as GetAnimation, but takes cell coordinates
            // directly.
            if (Account.Instance.Player.MapId > 1000 && Account.Instance.Player.MapId < 2000 && Account.Instance.Player.Party.PartyId == 0)
                rand = new System.Random(startPos.X + startPos.Y + Account.Instance.Player.RandomSeed);
            else
                rand = new System.Random(startPos.X + startPos.Y);


            for (int i = -5; i < 7; i++)
            {
                for (int j = -6; j < 6; j++)
                {
                    // Cell offsets are added before scaling by 20. This matches GetAnimation's
                    // pixel offsets when the start cell is the character position divided by 20.
                    Vector2 pos2 = new Vector2((startPos.X + i) * 20, (startPos.Y + j) * 20);
                    if (rand.Next() % 2 == 0)
                    {
                        Animations.AnimationData animation = new Animations.AnimationData("target", 1, 1000);

                        animation.Depth = .5f;
                        animation.Pattern = this.Id;
                        animation.Position = () => { return pos2; };

                        animations.Add(animation);
                    }
                }
            }

            return animations.ToArray();
        }

        public Animations.AnimationData[] GetAnimation2(Position startPos, Animations.AnimationData animationData)
        {
            throw new Exception();
        }

        public Animations.AnimationData[] GetAnimation3(Animations.AnimationData data, Position targetPos)
        {
            return new Animations.AnimationData[0];
        }
    }
}
