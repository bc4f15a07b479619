/*
 * A named filter value with a comparison type, Equal by default, and an operator. Each constructor
 * chains down to the parameterless one, which attaches a reflection Class built for the runtime
 * type.
 */
using System;
using System.Data.SqlClient;
using homegrown.reflection;

namespace homegrown.data{
	[Serializable]
	public class Condition:Object{
		private string name;
		public Condition(){Class = new Class(this.GetType());}
		public Condition(string n, string v): this(){name = n; Value = v;}
		public Condition(string n, string v, ConditionType t): this(n,v){type = t;}

		ConditionType type = ConditionType.Equal;

		public ConditionType Type{
			get{return type;}
			set{type = value;}
		}
		
		ConditionOperator op;

		public ConditionOperator Operator{
			get{return op;}
			set{op=value;}
		}

		private string v;
		public string Value{
			get{return v;}
			set{v = value;}
		}
		public string Name{get{return name;}set{name = value;}}

		/// <summary>
		/// Copies the four properties; the copy gets its own Class from the parameterless
		/// constructor, and the base User and ID are not copied.
		/// </summary>
		public Condition Clone()
		{
			Condition c = new Condition();
			c.Name = Name;
			c.Value = Value;
			c.Type = Type;
			c.Operator = Operator;

			return c;
		}

		public Condition(string n, string v, ConditionType t, ConditionOperator o): this(n,v,t){op = o;}
	}
}
