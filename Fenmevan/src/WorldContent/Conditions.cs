/*
 * Tracks a character's conditions by id in a concurrent map and sets ConditionsUpdated whenever
 * one is added, changed or removed, so a reader can notice the change and clear the flag.
 * MapCondition is a condition built from database condition 1 and named after the map type.
 */
using Fenmevan.Map;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Fenmevan.WorldContent
{
    public class Conditions
    {
        ConcurrentDictionary<int, Condition> _conditions = new ConcurrentDictionary<int, Condition>();

        /// <summary>
        /// Set on every Add and every successful Remove; nothing in this class clears it.
        /// </summary>
        public bool ConditionsUpdated { get; set; }
        public int Count => _conditions.Count;
        public ICharacter Character { get; }

        public Conditions(ICharacter character)
        {
            Character = character;
        }

        /// <summary>
        /// For an id already held, only the stored Level is updated and the stored object is
        /// returned, not the argument.
        /// </summary>
        public Condition Add(Condition condition)
        {
            bool result = _conditions.TryGetValue(condition.Id, out Condition early);
            if (result)
                early.Level = condition.Level;
            else
            {
                _conditions.TryAdd(condition.Id, condition);
                early = condition;
            }

            ConditionsUpdated = true;

            return early;
        }

        public bool Remove(int conditionId)
        {
            if (Has(conditionId))
            {
                _conditions.TryRemove(conditionId, out Condition c);

                ConditionsUpdated = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares the exact runtime type, so subclasses of the given type are not removed; it
        /// loops over a snapshot list.
        /// </summary>
        public void RemoveAll(Type type)
        {
            foreach (var entry in _conditions.ToList())
                if (entry.Value.GetType() == type)
                    Remove(entry.Key);
        }

        public Condition[] GetList() => _conditions.Values.ToArray();

        public bool Has(int conditionId, int level = 0)
        {
            Condition condition = Get(conditionId);

            return condition != null && condition.Level >= level;
        }
        public Condition Get(int conditionId)
        {
            _conditions.TryGetValue(conditionId, out Condition condition);

            return condition;
        }
    }

    public class MapCondition : Condition 
    {
        public MapCondition(MapType type)
        {
            Data = Database.DbManager.FindCondition(1);
            Data.name = type.ToString();

            // Only PvP and PvP arena maps get an icon name and Id 1; for other maps Id stays 0 and
            // IconName stays null.
            if (type == MapType.pvp || type == MapType.pvpArena)
            {
                IconName = "pvp";
                Id = 1;
            }
        }
    }
}
