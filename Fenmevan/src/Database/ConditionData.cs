/*
 * Plain record for one condition: its id, name, description and two flags, preventCool and
 * isNegative.
 */
using Fenmevan.WorldContent;
using System;

namespace Fenmevan.Database
{
    public class ConditionData
    {
        public Int16 id { get; set; }
        public string name { get; set; }
        public string desc { get; set; }
        public bool preventCool { get; set; }
        public bool isNegative { get; set; }
    }
}
