/*
 * Reads and writes values inside dynamic records whose fields sit in string-keyed dictionaries,
 * addressed by keys that start with '^'. UpdateContent walks a dotted path down from one record
 * and stores a value at its end, adding it at the first missing segment. FindContent parses a key
 * such as '^group[n].field[m]', picks a record from a list, then descends through nested
 * dictionaries and lists. GetGroupId gives the id FindContent uses to check that the picked record
 * shares the first record's group. A '!' after the caret turns the lookup into a boolean test for
 * absence.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;

namespace SuperTicker.ClientAPI
{
    public static partial class ContentManager
    {

        /// <summary>
        /// Prefers data.groupid when data is a dictionary holding that key, and otherwise falls
        /// back to the record's own id; either value must convert to long.
        /// </summary>
        public static long GetGroupId(dynamic record)
        {
            if (record.data != null)
            {
                var data = record.data as IDictionary<string, dynamic>;
                if (data != null && data.ContainsKey("groupid"))
                    return record.data.groupid;
            }

            return record.id;
        }

        public static void UpdateContent(dynamic record, string key, dynamic newVal)
        {
            if (record == null)
                return;

            // Group 3 is the path. Its lazy match leaves trailing digits and a final run of 'B' to
            // later groups, so '^items2' gives 'items' and '^a.b' gives 'a.b'. A key without a
            // leading caret, or one containing whitespace, does not match, and nothing changes.
            Regex regex = new Regex("(^\\^)(!)?((\\S+?))(\\d)*(B*$)");
            Match match = regex.Match(key);
            if(match != null && match.Success)
            {
                var fullPropertyName = match.Groups[0].Value;
                var isNegated = match.Groups[2].Length > 0;
                var groupName = match.Groups[3].Value;
                var rowProperty = match.Groups[4].Value;
                var rowIndex = -1;
                int.TryParse(match.Groups[5].Value, out rowIndex);

                var rowKey = match.Groups[6].Value;
                List<string> tokens = groupName.Split('.').ToList();
                dynamic targetRecord = record;
                var targetProp = tokens.FirstOrDefault();

                dynamic group = null;
                if ((record != null) && (tokens != null))
                {
                    group = record;
                }

                // Each pass consumes one segment. targetRecord and targetProp trail one step
                // behind group, so when every segment exists they end at the dictionary holding
                // the last segment and at that segment's key.
                while (group != null && tokens.Count > 0)
                {
                    var currProp = tokens.FirstOrDefault();
                    tokens.RemoveAt(0);

                    var groupDict = group as IDictionary<string, dynamic>;
                    if ((groupDict != null)
                        && (groupDict.ContainsKey(currProp)))
                    {
                        targetRecord = group;
                        targetProp = currProp;
                        group = groupDict[currProp];
                        continue;
                    }
                    else
                    {
                        // On the first missing segment newVal is stored under that segment's name
                        // in the current level, and the walk stops. A level that is not a
                        // dictionary takes nothing.
                        targetRecord = groupDict;
                        targetProp = currProp;
                        group = newVal;
                        groupDict?.Add(targetProp, group);
                        break;
                    }
                }

                // When the whole path existed, this overwrites the last segment's value. After an
                // Add in the loop, it assigns the same value again. A level that was not a
                // dictionary leaves targetRecord null, so nothing is stored.
                if ((targetRecord != null) && (targetProp != null))
                {
                    var targetDict = targetRecord as IDictionary<string, dynamic>;
                    if ((targetDict != null) && targetDict.ContainsKey(targetProp))
                    {
                        targetDict[targetProp] = newVal;
                    }
                }
            }
        }

        public static dynamic FindContent(IList<dynamic> content, string key)
        {
            if (content == null || content.Count == 0)
                return null;

            //^groupName
            //^people[0].name – get name of an item within group
            //^northwind.products.catalog[0].name

            dynamic firstRec = content[0];
            // This group id of the first record is the reference that the chosen record must match
            // further down.
            var groupGuid = GetGroupId(firstRec);
            var index = 0;
            // Matches the caret, an optional '!', the group name and any bracket indexes placed
            // directly after it; group 6 keeps only the last index, so '^people[1][3]' yields 3.
            Match propMatch = Regex.Match(key, "(^\\^)(!)?(\\w+)((\\[(\\d+)\\])+)?");
            // Finds every '.name' or '.name[i]' segment anywhere in the key, and names may contain
            // spaces. In '^northwind.products.catalog[0].name' it yields products, then catalog
            // with index 0, then name, while propMatch reads 'northwind' with no index.
            Regex recordPropRegex = new Regex("\\.([\\w ]+)((\\[(\\d+)\\])*)?");

            if (propMatch.Success)
            {
                var fullPropertyName = propMatch.Groups[0].Value;
                var isNegated = !string.IsNullOrWhiteSpace(propMatch.Groups[2].Value);
                var groupName = propMatch.Groups[3].Value;
                var rowIndex = 0;
                var startIndex = 0;
                var isArrayProp = false;
                dynamic rfRec;

                // A bracket after the group name does one of two things. If the first record's
                // group value is a list, the bracket indexes that list. Otherwise it selects which
                // record of content to read, so '^people[2]' reads content[2].
                if (!string.IsNullOrWhiteSpace(propMatch.Groups[6].Value))
                {
                    var firstData = content[startIndex].data as IDictionary<string, dynamic>;
                    if (firstData.ContainsKey(groupName) &&
                        firstData[groupName] is System.Collections.IList)
                    {
                        isArrayProp = true;
                    }

                    int.TryParse(propMatch.Groups[6].Value, out rowIndex);
                    if (!isArrayProp)
                    {
                        startIndex = rowIndex;
                    }
                }

                rfRec = null;

                // An index past the end of content leaves rfRec null, so the result is null, or
                // true when negated.
                if (startIndex < content.Count)
                {
                    rfRec = content[startIndex];
                }

                dynamic match = null;
                string propName = null;
                int parentRowIndex = -1;
                if (rfRec != null)
                {
                    // Only a record whose group id equals the first record's is read; with
                    // startIndex 0 this always holds.
                    if ((content.Count > startIndex) && (GetGroupId(content[startIndex]) == groupGuid))
                    {
                        index = Math.Max(index, startIndex + 1);
                        var recordData = rfRec.data as IDictionary<string, dynamic>;
                        if (recordData.ContainsKey(groupName))
                        {
                            match = recordData[groupName];
                            var matches = recordPropRegex.Matches(key);
                            if (matches.Count > 0)
                            {
                                // A list-valued group first takes its bracket index, so
                                // "^people[1].name" reads the second entry's name.
                                if (isArrayProp && match is System.Collections.IList)
                                    match = match.Count > rowIndex ? match[rowIndex] : null;

                                for (int i = 0; match != null && i < matches.Count; ++i)
                                {
                                    Match m = matches[i];

                                    if (m == null)
                                        break;

                                    propName = m.Groups[1].Value;
                                    // A segment without a bracket resets the index to 0, so a
                                    // list-valued field yields its first element unless it is
                                    // indexed.
                                    parentRowIndex = 0;
                                    if (!string.IsNullOrWhiteSpace(m.Groups[4].Value))
                                    {
                                        int.TryParse(m.Groups[4].Value, out parentRowIndex);
                                    }

                                    var matchData = match as IDictionary<string, dynamic>;
                                    // A level that is not a dictionary has no such field.
                                    if (matchData != null && matchData.ContainsKey(propName))
                                    {
                                        match = matchData[propName];

                                        if (match is System.Collections.IList)
                                        {
                                            if (match.Count > parentRowIndex)
                                            {
                                                match = match[parentRowIndex];
                                            }
                                            else
                                            {
                                                match = null;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        match = null;
                                    }
                                }
                            }
                            else
                            {
                                // With no dotted segments, a list-valued group yields its element
                                // at rowIndex, which is 0 without a bracket, so '^people' returns
                                // the first entry.
                                if (match is System.Collections.IList)
                                {
                                    if (match.Count > rowIndex)
                                    {
                                        match = match[rowIndex];
                                    }
                                    else
                                    {
                                        match = null;
                                    }
                                }
                            }
                        }
                        else
                        {
                            match = null;
                        }
                    }
                }

                dynamic result = match;
                if (isNegated)
                {
                    // Negation turns the lookup into a test: true for a missing value or a literal
                    // false, and false for anything else, including 0 or an empty string.
                    result = (result == null) || object.Equals(result, false);
                }

                return result;
            }

            return null;
        }
    }
}
