/*
 * Models the conditions attached to a source line. Each DataFlexLineCondition keeps one clause
 * with its keyword, NOT flag, status flag and status table. DataFlexLineConditions gathers these
 * clauses together with an indicators string and begin/end flags. Callers add clauses through
 * AddCondition, then use HasAny, IsElse or ConditionsText to test the conditions or rebuild their
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataFlex
{
    public class DataFlexLineCondition
    {
        /// <summary>
        /// Keyword of the clause; IsElse compares it with "ELSE" exactly, so the case must match.
        /// </summary>
        public String conditionType { get; set; }
        public bool HasNot { get; set; }
        public bool IsStatus { get; set; }
        public String StatusTableName { get; set; }
        public String Condition { get; set; }

        public DataFlexLineCondition(String type, bool isStatus, String statusTableName, String condition, bool hasNot)
        {
            this.conditionType = type;
            this.IsStatus = isStatus;
            this.StatusTableName = statusTableName;
            this.Condition = condition;
            this.HasNot = hasNot;

        }

    }

    public class DataFlexLineConditions
    {
        /// <summary>
        /// Clauses in the order they were added; ConditionsText writes them in that order.
        /// </summary>
        public List<DataFlexLineCondition> Conditions;

        /// <summary>
        /// True when HasIndicators is set or at least one clause exists; Indicators text alone does
        /// not count unless HasIndicators is also set.
        /// </summary>
        public bool HasAny
        {
            get
            {
                if (HasIndicators) { return true; }
                if (this.Conditions.Count() > 0) { return true; }
                return false;
            }
        }
        public bool HasIndicators { get; set; }
        public String Indicators { get; set; }

        public bool IsBegin { get; set; }
        public bool IsEnd { get; set; }

        public DataFlexLineConditions()
        {
            this.HasIndicators = false;
            this.Indicators = "";
            this.Conditions = new List<DataFlexLineCondition>();
            this.IsBegin = false;
            this.IsEnd = false;

        }

        /// <summary>
        /// Only the first clause is checked, so an ELSE that follows other clauses is not reported.
        /// </summary>
        public bool IsElse
        {
            get
            {
                if ((this.Conditions.Count() > 0) && (this.Conditions.First().conditionType == "ELSE"))
                {
                    return true;
                }

                return false;
            }
        }

        public void AddCondition(String type, bool isStatus, String statusTableName, String condition, bool hasNot)
        {
            this.Conditions.Add(new DataFlexLineCondition(type, isStatus, statusTableName, condition, hasNot));
        }

        /// <summary>
        /// Each clause ends with a space, so the result has a trailing space. Example:
        /// HasIndicators with Indicators "[found]" plus one clause of type IF, HasNot true,
        /// condition x gives "[found] IF NOT x ".
        /// </summary>
        public String ConditionsText
        {
            get
            {
                String txt = "";
                if (this.HasIndicators)
                {
                    txt = txt + this.Indicators;
                }
                if (this.Conditions.Count() > 0)
                {
                    if (this.HasIndicators)
                    {
                        txt = txt + " ";
                    }
                    foreach (DataFlexLineCondition c in this.Conditions)
                    {
                        txt = txt + c.conditionType;
                        txt = txt + " ";
                        if (c.HasNot) { txt = txt + "NOT "; }
                        txt = txt + c.Condition;
                        txt = txt + " ";
                    }
                }
                return txt;
            }
        }
    }
}
