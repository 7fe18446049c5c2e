/*
 * Resolves a field reference string against one SharePoint list item and returns its value as
 * text, or null. GetFieldValue recognises four forms: a lookup
 * "source=targetField@listUrl(queryField)", "name[n]" for one part of a ";#"-separated value,
 * "name{text}" for a True/False containment test, and a plain field name. Lookups resolve their
 * source part recursively and then query another list through getListItemField. Plain and suffixed
 * names are found by display name first and internal name second, and every failed lookup is
 * appended to MissingFields.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

using Microsoft.SharePoint;

namespace DalleMex.SharePoint.Publishing.Fsm
{
	/// <summary>
	/// Summary description for HnFieldProxy.
	/// </summary>
	public class HnFieldProxy
	{
		const string traceCategory = "HnEventReceiver";

		SPListItem listItem;

		/// <summary>
		/// Stays null until the first failed lookup, then gains one quoted name per line; a name
		/// missed by display name is recorded even if the internal-name fallback then finds it.
		/// </summary>
		string missingFields;
		public string MissingFields
		{
			get
			{
				return this.missingFields;
			}
		}

		public HnFieldProxy(SPListItem listItem)
		{
			if (listItem == null)
			{
				throw new ArgumentNullException("listItem");
			}

			this.listItem = listItem;
		}

		/// <summary>
		/// An unknown internal name arrives as ArgumentException, which becomes a null result plus
		/// a MissingFields entry.
		/// </summary>
		SPField getFieldByInternalName(string internalName)
		{
			try
			{
				return this.listItem.Fields.GetFieldByInternalName(internalName);
			}
			catch (ArgumentException)
			{
				this.missingFields += "'" + internalName + "'" + Environment.NewLine;
				return null;
			}
		}

		SPField getFieldByDisplayName(string displayName)
		{
			try
			{
				return this.listItem.Fields[displayName];
			}
			catch (ArgumentException)
			{
				this.missingFields += "'" + displayName + "'" + Environment.NewLine;
				return null;
			}
		}

		/// <summary>
		/// Returns null for a missing field, a null value, or any exception, since the catch below
		/// swallows everything.
		/// </summary>
		public string GetFieldValue(string name)
		{
			try
			{
				string key = name;

				// For example, "Code=Title@/Lists/Ref(Label)" reads Code from this item, finds the
				// item in /Lists/Ref whose Title equals it, and returns that item's Label.
				Regex lookupRegex = new Regex(@"^(?<sourceCompareField>.+)=(?<targetCompareField>.+)@(?<targetListUrl>.+)\((?<targetQueryField>.+)\)$");
				if (lookupRegex.IsMatch(name))
				{
					HnLogger.Verbose(traceCategory, "get field value of lookup field");
					Match match = lookupRegex.Match(name);
					// The source part goes back through GetFieldValue, so it may itself carry an
					// index, a containment test or another lookup.
					string sourceCompareFieldValue = GetFieldValue(match.Groups["sourceCompareField"].Value);
					return getListItemField(sourceCompareFieldValue, match.Groups["targetCompareField"].Value, 
						match.Groups["targetListUrl"].Value, match.Groups["targetQueryField"].Value);
				}

				int index = -1;
				string containedValue = null;

				// "Authors[1]" gives key "Authors" and index 1, a zero-based position among the
				// split parts.
				Regex indexedRegex = new Regex(@"^(?<name>.+)\[(?<index>\d+)\]$");
				if (indexedRegex.IsMatch(name))
				{
					key = indexedRegex.Match(name).Result("${name}");

					string indexValue = indexedRegex.Match(name).Result("${index}");
					index = int.Parse(indexValue);
				}
				else
				{
					// Tried only when there is no index suffix: "Tags{Red}" gives key "Tags" and
					// containedValue "Red".
					Regex hasRegex = new Regex(@"^(?<name>.+)\{(?<index>.+)\}$");
					if (hasRegex.IsMatch(name))
					{
						key = hasRegex.Match(name).Result("${name}");
						containedValue = hasRegex.Match(name).Result("${index}");
					}
				}

			    SPField field = this.getFieldByDisplayName(key) ?? this.getFieldByInternalName(key);
			    if (field == null)
				{
					return null;
				}

				object fieldValue = this.listItem[field.Id];

				if (fieldValue == null)
				{
					return null;
				}

				// User values mix numeric ids with names, so they take their own parser.
				if (field is SPFieldUser)
				{
					return this.getParsedUserFieldValue(fieldValue.ToString(), index, containedValue);
				}
				else
				{
					return this.getParsedValue(fieldValue.ToString(), index, containedValue);
				}
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// A value without ";#" comes back unchanged, so index and containedValue are ignored for
		/// it. Example: ";#A;#B;#" trims to "A;#B" and then becomes "A#B"; index 1 gives "B", index
		/// 5 gives "", {B} gives "True", and no suffix gives "A;B".
		/// </summary>
		private string getParsedValue(string fieldValue, int index, string containedValue)
		{
			if (String.IsNullOrEmpty(fieldValue))
			{
				return fieldValue;
			}

			if (fieldValue.Contains(";#"))
			{
				if (fieldValue.StartsWith(";#"))
				{
					fieldValue = fieldValue.Substring(2);
				}

				if (fieldValue.EndsWith(";#"))
				{
					fieldValue = fieldValue.Substring(0, fieldValue.Length - 2);
				}

				// ";# -> #" - to avoid situation like "id1;# -> ;#id1#;# -> id1#"
				fieldValue = fieldValue.Replace(";#", "#");

				if (index >= 0)
				{
					string[] parsedItems = fieldValue.Split(new char[] {'#'});
					fieldValue = parsedItems.Length > index ? parsedItems[index] : "";
				}
				else if (!String.IsNullOrEmpty(containedValue))
				{
					// This is a substring test, so {Red} also matches "Redwood"; the result is
					// "True" or "False".
					fieldValue = (fieldValue.IndexOf(containedValue) > -1).ToString();
				}
				else
				{
					fieldValue = fieldValue.Replace("#", ";");
				}
			}

			return fieldValue;
		}

		/// <summary>
		/// Example: "12;#Ann;#15;#Bob" becomes "12#Ann#15#Bob", so index 1 gives "Ann" and index 2
		/// gives "15".
		/// </summary>
		private string getParsedUserFieldValue(string fieldValue, int index, string containedValue)
		{
			if (String.IsNullOrEmpty(fieldValue))
			{
				return fieldValue;
			}

			if(fieldValue.Contains(";#"))
			{
				if (fieldValue.StartsWith(";#"))
				{
					fieldValue = fieldValue.Substring(2);
				}
				
				if (fieldValue.EndsWith(";#"))
				{
					fieldValue = fieldValue.Substring(0, fieldValue.Length - 2);
				}

				// ";# -> #" - to avoid situation like "id1;# -> ;#id1#;# -> id1#"
				fieldValue = fieldValue.Replace(";#", "#");

				if (index >= 0)
				{
					string[] parsedItems = fieldValue.Split(new char[] {'#'});
					fieldValue = parsedItems.Length > index ? parsedItems[index] : "";
				}
				else
				{
					if (!String.IsNullOrEmpty(containedValue))
					{
						fieldValue = (fieldValue.IndexOf(containedValue) > -1).ToString();
					}
					else
					{
						StringBuilder resultBuilder = new StringBuilder();

						// The added "#" delimiters let the lookbehind find the first name as well;
						// "#12#Ann#15#Bob#" yields Ann and Bob, which are joined as "Ann;Bob".
						Match match = Regex.Match(String.Format("#{0}#", fieldValue), @"(?<=#\d+#)[^#]+");
						while (match.Success)
						{
							resultBuilder.Append(";").Append(match.Value);
							match = match.NextMatch();
						}

						// If no id-name pair matched, it falls back to plain separator
						// replacement.
						fieldValue = resultBuilder.Length > 0 ? resultBuilder.ToString().Substring(1) : fieldValue.Replace("#", ";");
					}
				}
			}

			return fieldValue;
		}

		/// <summary>
		/// Returns the first matching item's field as a string, null if that field is empty, and
		/// String.Empty when nothing matches or any step throws.
		/// </summary>
		private string getListItemField(string sourceCompareFieldValue, string targetCompareField, 
			string targetListUrl, string targetQueryField)
		{
			try
			{
				HnLogger.Verbose(traceCategory, 
					$">getListItemField('{sourceCompareFieldValue}', '{targetCompareField}', '{targetListUrl}', '{targetQueryField}')");

				if (targetListUrl.StartsWith("/"))
				{
					string siteUrl = this.listItem.Web.Site.Url + "/";
					HnLogger.Verbose(traceCategory, $"siteUrl = '{siteUrl}'");

					siteUrl = siteUrl.Substring(0, siteUrl.IndexOf("/", siteUrl.IndexOf("://") + 3));

					targetListUrl = siteUrl + targetListUrl;
				}

				using (SPSite spSite = new SPSite(targetListUrl))
				{
					HnLogger.Verbose(traceCategory, $"spSite = '{spSite.Url}'");

				    using (SPWeb spWeb = spSite.OpenWeb())
				    {
				        HnLogger.Verbose(traceCategory, $"spWeb = '{spWeb.Url}'");

				        // GetList needs a server-relative path, so scheme and host are dropped
				        // again.
				        string serverRelativeTargetListUrl = targetListUrl.Substring(targetListUrl.IndexOf("/", targetListUrl.IndexOf("://") + 3));
				        HnLogger.Verbose(traceCategory, $"serverRelativeTargetListUrl = '{serverRelativeTargetListUrl}'");

				        SPList targetList = spWeb.GetList(serverRelativeTargetListUrl);

				        SPQuery query = new SPQuery();
				        // Escapes the value for embedding in CAML XML; "&" goes first so the
				        // entities added afterwards are not escaped twice.
				        sourceCompareFieldValue = sourceCompareFieldValue.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
				        query.Query = $"<Where><Eq><FieldRef Name=\"{targetCompareField}\"></FieldRef><Value Type=\"Text\">{sourceCompareFieldValue}</Value></Eq></Where>";

				        HnLogger.Verbose(traceCategory, $"Query = '{query.Query}'");

				        SPListItemCollection targetCollection = targetList.GetItems(query);
				        HnLogger.Verbose(traceCategory, $"found {targetCollection.Count} items");

				        if (targetCollection.Count > 0)
				        {
				            // Only the first match is used. A non-string field value is returned
				            // as its string form.
				            string targetQueryFieldValue = targetCollection[0][targetQueryField]?.ToString();
				            HnLogger.Verbose(traceCategory, $"targetQueryFieldValue = '{targetQueryFieldValue}'");

				            return targetQueryFieldValue;
				        }
				    }
				}
			}
			catch (Exception exc)
			{
				HnLogger.Verbose(traceCategory, $"getListItemField error: {exc.Message}");
			}

			return String.Empty;
		}
	}
}
