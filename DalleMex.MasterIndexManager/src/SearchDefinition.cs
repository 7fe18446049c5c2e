/*
 * Builds the text of a SQL WHERE condition: each SearchItem turns one column, operator and value
 * into a predicate, and SearchDefinition joins its items in list order with each item's own
 * AND/OR, drops the trailing one and wraps the whole in parentheses. A criteria string passed to
 * the constructor replaces all of this and is returned unchanged.
 */
using System;
using System.Collections;
using DalleMex.MasterIndexManager;

namespace DalleMex.MasterIndexManager
{
	//SearchItem class
	public class SearchItem
	{
		/// <summary>
		/// Initialization of SearchItem class
		/// </summary>
		/// <param name="dbmap">DB Column name for SearchItem</param>
		/// <param name="oprator">DB Operator name for SearchItem</param>
		/// <param name="value">value of SearchItem</param>
		/// <param name="boolOperator">Boolian Operator for SearchItem. Can be "AND" or "OR"  </param>
		public SearchItem(string dbmap, string oprator, string value, string dbType, string boolOperator)
		{
			DBMap = dbmap;
			Operator = oprator;
			// Turns "*" wildcards into SQL's "%", so "Sm*" compared with LIKE matches values
			// starting with "Sm".
			Value = value.Replace("*","%");
			DBType = dbType;
			BoolOperator = boolOperator;
		}

		/// <summary>
		/// Converts datetime string to specified format for SQL comarisons.
		/// This method used internaly to execute some part of ToString() method 
		/// </summary>
		/// <param name="value">DateTime string</param>
		/// <returns>converted value</returns>
		private string getDateTimeFormat(string value)
		{
			return String.Format("( CONVERT(VARCHAR,CONVERT(DATETIME,'{0}',120),120) )",value.Replace("'","''"));
		}

		public override string ToString()
		{
			// A value containing eight dashes means "no value" and yields an IS NULL test, unless
			// the operator is exactly "In", which then falls through to the final empty result.
			if (Value.IndexOf("--------") > -1 && Operator.GetHashCode() != "In".GetHashCode())
				return String.Format("( {0} IS NULL )",DBMap);

			else if (Value.IndexOf("--------")==-1 && Operator.GetHashCode() != "In".GetHashCode())
			{
				// DATETIME columns (checked case-insensitively) are compared as style-120 text on
				// both sides; single quotes in the value are doubled so they stay inside the
				// literal.
				if(DBType.ToUpper().GetHashCode()=="DATETIME".GetHashCode())
					return String.Format("( CONVERT(VARCHAR,{0},120) {1} CONVERT(VARCHAR,CONVERT(DATETIME,'{2}',120),120) )",DBMap,Operator,Value.Replace("'","''"));
				else
					return String.Format("( {0} {1} '{2}' )",DBMap,Operator,Value.Replace("'","''"));
			}
			else if (Value.IndexOf("--------")==-1 && Operator.GetHashCode() == "In".GetHashCode() && DBType.ToUpper().GetHashCode()!="DATETIME".GetHashCode())
			{
				// Semicolons separate the list members, and each member is quoted on its own.
				string[] strArray=Value.Split(';');
				string strorList="";
				foreach (string str in strArray)
					strorList+=String.Format("'{0}',",str.Replace("'","''"));
				
				strorList=strorList.Substring(0,strorList.Length-1);
				// Example: DBMap "Code" and Value "a;b" give "Code IN ('a','b')" once the trailing
				// comma is cut; unlike the other branches, the result has no outer parentheses.
				return String.Format("{0} IN ({1})",DBMap,strorList);
			}
			else if (Value.IndexOf("--------")==-1 && Operator.GetHashCode() == "In".GetHashCode() && DBType.ToUpper().GetHashCode()=="DATETIME".GetHashCode())
			{
				string[] strArray=Value.Split(';');
				string strorList="";
				foreach (string str in strArray)
					strorList+=String.Format("{0},", getDateTimeFormat(str));
				
				strorList=strorList.Substring(0,strorList.Length-1);
				return String.Format("CONVERT(VARCHAR,{0},120) IN ({1})",DBMap,strorList);
			}
			else
				return "";
		}

        public string DBMap = "";

		public string Operator = "=";

		public string Value = "";

		public string DBType = "VARCHAR";

		public string BoolOperator = "AND";
	}
	

	//SearchDefinition class
	public class SearchDefinition : System.Collections.ArrayList
	{
		private string _criteria = "";

		public SearchDefinition() : base(){}

		public SearchDefinition(string criteria) : base()
		{
			_criteria = criteria;
		}

		//Typed indexer
		public new SearchItem this [ int index ]
		{
			get
			{
				return (SearchItem)base[index];
			}
		}

		public override string ToString()
		{
			if (_criteria.Length == 0)
			{
				string strResult = "";
				for (int i=0; i<this.Count;i++)
				{
					SearchItem siSearchItem = this[i];
					// Every item, including the last, gets its operator appended, e.g. "(A) AND
					// (B) OR " for two items.
					strResult += siSearchItem.ToString() + string.Format(" {0} ", siSearchItem.BoolOperator );
				}
				if (strResult.Length > 0)
				{
					// Only a trailing " AND " or " OR " is cut: "x AND " minus four characters
					// leaves "x ", giving "( x  )"; an empty list returns an empty string.
					if (strResult.EndsWith(" AND ")) 
						strResult = "( " + strResult.Substring(0,strResult.Length - 4) + " )";
					else if (strResult.EndsWith(" OR ")) 
						strResult = "( " + strResult.Substring(0,strResult.Length - 3) + " )";
					else 
						strResult = "( " + strResult + " )";
				}
				return strResult;
			}
			else
				return _criteria;
		}
	}
	

}
