using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using OrbCreationExtensions;
using UnityEngine;
using UnityEngine.UI;


public class FormatParser {

    // Start of Format Parser

    //recursive, returns the new text (macro resolved) and index (to continue parsing)
    public static PassageTextResult ParsePassageText(string text, int index, Hashtable variables) {

        // Only stopping point of the recursion: the default case pushes matchIndex to text.Length,
        // so the next call lands here with index past the end.
        if (index > text.Length - 1) {

            return new PassageTextResult () {
                text = RemoveEmptyMultilines (text),
                endIndex = text.Length - 1
            };
        }

        // Find from the rest of the text the next macro
        Match match = Regex.Match(text, @"\(if:|\(set:|\(print:|\(inline:|\(#|\(color:|\(text-color:|\(size:|\(text-size:|\[gesture|\[tap|\[skill|\[relation|\[damage");
        int matchIndex = match.Index;

        // Each case returns text that may be shorter or longer than before, so matchIndex is only
        // a rough place to resume and is not an offset into the original text.
        switch(match.Value)
        {
            // In case of conditional (if: (conditional)[result])
            case @"(if:":
                text = ParseConditional(text, matchIndex, variables);
                break;

            // In case of set variable (set: false to $finished_syllabus)
            case @"(set:":
                text = ParseSet(text, matchIndex, variables);
                break;

            // In case of variable print text (print: $name)
            case @"(print:":
                text = ParseVar(text, matchIndex, variables);
                break;

            // In case of inline image (inline: "image_small")
            case @"(inline:":
                text = ParseInlineImage(text, matchIndex);
                break;

            // In case of color text (color:/#990100)[warm colour]
            case @"(color:":
            case @"(text-color:":
            case @"(#":
                text = ParseColor(text, matchIndex);
                break;

            // In case of size text (size:100%)[warm colour]
            case @"(size:":
            case @"(text-size:":                
                text = ParseSize(text, matchIndex);
                break;     

            // In case of set skill [skill Film 3]
            case @"[skill":
                text = ParseSetSkill(text, matchIndex, variables);
                break;

            // In case of damage [damage bottom 3]
            case @"[damage":
                text = ParseSetDamage(text, matchIndex, variables);
                break;

            // In case of relation [relation Clement 1]
            case @"[relation":
                text = ParseSetRelation(text, matchIndex, variables);
                break;


            // In case of gesture [gesture left/right/up/down] 
            case @"[gesture":
                // Since it parses the whole gesture the first time it is called, if this is the same gesture instance, we skip it for the future and put it on the dialogue by adding "xtag"
                if (matchIndex > index || index == 0)
                {
                    return new PassageTextResult()
                    {
                        text = text.Insert(matchIndex + 1, @"x"),
                        endIndex = matchIndex + 1
                    };
                }
                text = text.Insert(matchIndex + 1, @"x");
                break;

            // In case of tap [tap left/right/up/down]
            case @"[tap":
                // Since it parses the whole gesture the first time it is called, if this is the same gesture instance, we skip it for the future and put it on the dialogue by adding "xtag"
                if (matchIndex > index || index == 0)
                {
                    return new PassageTextResult()
                    {
                        text = text.Insert(matchIndex + 1, @"x"),
                        endIndex = matchIndex + 1
                    };
                }
                text = text.Insert(matchIndex + 1, @"x");
                break;


            // No macro is left (match.Value is empty), so the recursion ends on the next call.
            default:
                matchIndex = text.Length;
                break;
        }

        return ParsePassageText(text, matchIndex + 1, variables);
    }

    public static string ParseVar(string text, int startIndex, Hashtable variables) {

        // If there is no ")" the macro is taken to run to the last character.
        int end = text.IndexOf(@")", startIndex);
        int beginning = text.IndexOf(@":", startIndex) + 1;

        if(end == -1)
        {
            end = text.Length - 1;
        }

        string varName = text.Substring(beginning, end - beginning);
        string substitute = text.Substring(startIndex, end - startIndex + 1);

        // Whitespace and line breaks are stripped so "(print: $name )" looks up "$name".
        varName = Regex.Replace(varName, @"[\n\r\s]*", string.Empty);

        // Every identical occurrence of this macro text is replaced at once, not only the one at
        // startIndex.
        return text.Replace(substitute, Convert.ToString(GetVariableValue(varName, variables)));
    }

    public static string ParseSet(string text, int startIndex, Hashtable variables) {

        int firstI = startIndex;
        int endI = text.IndexOf(@")", firstI);
        int randomI = text.IndexOf(@"(random:", firstI);

        // With "(set: $x to (random: 1,6))" the first ")" closes the random call. The end is moved
        // to the ")" after it so the whole set macro is removed.
        if (randomI > -1 && randomI < endI) {
            int randomEnd = text.IndexOf(@")", randomI);
            endI = text.IndexOf(@")", randomEnd + 1);
        }


        // Skips the five characters of "(set:"; the remainder is the assignment, e.g. "$x to 3".
        string setTo = text.Substring((firstI + 5), endI - firstI - 5);
        setTo = setTo.Trim();
        var parsed = ParseSetVar(setTo, variables);

        if (variables.ContainsKey(parsed.Key))
            variables[parsed.Key] = parsed.Value;
        else
            variables.Add(parsed.Key, parsed.Value);

        // The macro is removed completely and leaves no text in the passage.
        return text.Remove(firstI, (endI - firstI + 1));
    }

    // Convert false to $finished_syllabus -> {$finished_syllabus, false}
    public static KeyValuePair<string, object> ParseSetVar(string var, Hashtable variables) {

        // Check if the variable assignation is a boolean
        Match match = Regex.Match(var, " to |=");

        if (match.Success) {
            // "set: false to $finished_syllabus"
            // This would return 'false'
            string value = var.Substring(0, match.Index).Trim();

            // This would return '$finished_syllabus'
            string name = var.Substring(match.Index + match.Value.Length, var.Length - match.Index - match.Value.Length).Trim();

            // A right side that contains a quote is handled as a string first, even if it also has
            // "+" or "-".
            int plus = name.IndexOf(@"+");
            int minus = name.IndexOf(@"-");
            int random = name.IndexOf(@"(random:");
            int varAssignation = name.IndexOf(@"$");
            Match stringTest = Regex.Match(name, "\"|&quot;");

            bool isString = stringTest.Success;

            // Parse string
            if (isString)
            {
                return new KeyValuePair<string, object>(
                    value,
                    Regex.Replace(name, "\"|&quot;", string.Empty)
                );
            }
            else if (random > -1) {

                // "(random: 1,6)" becomes "1,6" and is split on the comma; exactly two integers
                // are expected.
                string[] range = name.Replace(@"(random:", string.Empty).Replace(@")", string.Empty).Trim().Split(',');

                // Unity's int Random.Range excludes the upper bound, so +1 makes it inclusive: 1,6
                // gives 1 to 6.
                int randomValue = UnityEngine.Random.Range(Convert.ToInt32(range[0]), (Convert.ToInt32(range[1]) + 1));

                return new KeyValuePair<string, object>(value, randomValue);
            }
            else if (plus > -1) {

                // Changing the value from $piggys to it
                name = name.Replace("it", variables.GetInt(value).ToString());

                string[] operation = name.Split('+');

                // Exactly one "+" with an integer on both sides is expected. Convert.ToInt32
                // allows surrounding spaces and throws on anything else.
                int result = Convert.ToInt32(operation[0]) + Convert.ToInt32(operation[1]);

                return new KeyValuePair<string, object>(value, result);
            }
            else if (minus > 0) {

                // Changing the value from $piggys to it
                name = name.Replace("it", variables.GetInt(value).ToString());

                // Split on the first and any further "-"; only the first two parts are used, so a
                // negative "it" gives an empty first part and throws. A plain negative number such
                // as "-1" starts with "-" and is read as an int below.
                string[] operation = name.Split('-');

                int result = Convert.ToInt32(operation[0]) - Convert.ToInt32(operation[1]);

                return new KeyValuePair<string, object>(value, result);
            }
            else if (varAssignation > -1) {
                return new KeyValuePair<string, object>(value, GetVariableValue(name, variables));
            } else {

                int number = 0;

                // Is the value an int?
                if ( int.TryParse(name, out number) ) {

                    return new KeyValuePair<string, object> (value, number);

                }
                // Or is it a boolean?
                else if (name == "false" || name == "true") {

                    return new KeyValuePair<string, object> (value, bool.Parse(name));

                }

            }

            
        } else {
            // This does not make sense, there are no macros without values!
        }

        // Reached when there is no separator, or when the right side is not an int or a bool.
        throw new Exception("You can't set variable to nothing.");
    }

    // Start of ParseConditional

    public static string ParseConditional(string text, int startIndex, Hashtable variables) {

        int beginning = startIndex; // index of (if

        if (beginning == -1) {
            // In case something fails.
            return text;
        }

        // Check the value of the first conditional
        // Get the results
        string finalResult = EvaluateConditionals(text, beginning, variables);


        // finds the end of the whole conditional chain
        int conditionalEnd = FindConditionalEnd(text, beginning + 1) + 1;

        // Removes all the conditionals and just adds the final evaluation
        text = text.Remove(beginning, conditionalEnd - beginning);

        // The chosen branch is inserted where "(if:" started. Macros inside it are found by the
        // next scan of ParsePassageText.
        return text.Insert(beginning, finalResult);
    }

    public static string EvaluateConditionals(string text, int startIndex, Hashtable variables) {

        // The condition is the text between the first ":" and the first ")" after startIndex, so a
        // ")" inside the condition would cut it short.
        int openingTagEnd = text.IndexOf(@")", startIndex);
        int first2Points = text.IndexOf(@":", startIndex);
        string firstCond = text.Substring(first2Points + 1, openingTagEnd - first2Points - 1);
        firstCond = firstCond.Trim();

        bool evaluateFirstCond = EvaluateConditional(firstCond, variables);
        // A bare "(else:)" yields an empty condition, which EvaluateConditional treats as true, so
        // the else branch wins.
        int resultStart = text.IndexOf(@"[", openingTagEnd);

        if (evaluateFirstCond) {
            // Return the string between the [] of if:
            return text.Substring(resultStart+1, FindTagEndIndex(text, openingTagEnd) - resultStart - 1);
        } else {

            // Start from the next else we don't want to eval this if conditional in case there's nested ifs
            int nextElseEnd = FindNextElse(text, openingTagEnd);

            if(nextElseEnd == -1) {
                return string.Empty;
            } else {
                // Evaluate the next construct
                return EvaluateConditionals(text, nextElseEnd, variables);
            }
        }
    }

    /// <summary>
    /// Skips past each else attached to this chain in turn and returns the closing "]" of the last
    /// branch.
    /// </summary>
    public static int FindConditionalEnd(string text, int index) {

        int foundElse = FindNextElse(text, index);

        if(foundElse > -1) {
            return FindConditionalEnd(text, foundElse+1);
        }

        return FindTagEndIndex(text, index + 1);
    }

    /// <summary>
    /// Returns the index of the next "(else" only if no "(if:" comes before it. Otherwise the else
    /// belongs to a later if and -1 is returned.
    /// </summary>
    public static int FindNextElse(string text, int startIndex) {

        // Find the end of the current tag (in case of multiple nesteds or I'll go crazy)
        int contentEnd = FindTagEndIndex(text, startIndex);

        int nextIf = text.IndexOf(@"(if:", contentEnd);
        int nextElse = text.IndexOf(@"(else", contentEnd);

        // nextElse can be -1 here, and then -1 is returned.
        if (nextIf == -1 || nextIf > nextElse) {
            return nextElse;
        } else {
            return -1;
        }
    }

    /// <summary>
    /// Only the first operator found is used, in text order. An empty condition is true. An unknown
    /// variable without an operator is false.
    /// </summary>
    public static bool EvaluateConditional(string conditional, Hashtable variables) {

        // Sample condition       (if: $current_chip is name)
        // Sample condition       (if: $current_chip > 80)
        // Sample condition       (if: $finished_phrase)

        Match match = Regex.Match(conditional, " is |>|<|&gt;|&lt;|!");
        string var = string.Empty;
        string varValue = string.Empty;

        if(match.Success)
        {
            // Returns $current_chip
            var = conditional.Substring(0, match.Index).Trim();

            // Returns name
            varValue = conditional.Substring(match.Index + match.Value.Length, conditional.Length - match.Index - match.Value.Length).Trim();

        }

        // Equals compares the boxed values, so the types must match: an int 1 is not equal to a
        // bool or to the string "1".
        if(match.Value == " is ")
        {
            return GetVariableValue(var, variables).Equals(GetVariableValue(varValue, variables));
        }
        else if(match.Value == ">" || match.Value == "&gt;")
        {
            // Both sides must resolve to ints. A bool, a string or null makes the cast throw.
            return (int)GetVariableValue(var, variables) > (int)GetVariableValue(varValue, variables);
        }
        else if(match.Value == "<" || match.Value == "&lt;")
        {
            return (int)GetVariableValue(var, variables) < (int)GetVariableValue(varValue, variables);
        }
        else if (conditional.Trim() == string.Empty)
        {
            return true;
        }
        else if(match.Value == "!")
        {
            // "!" is stripped wherever it appears and the rest is used as the variable name.
            object val = variables.GetValue(conditional.Replace("!", string.Empty));
            return !Convert.ToBoolean(val);
        }
        else if (variables.Contains(conditional))
        {
            // Just check if the variable is true or false
            object val = variables.GetValue(conditional);

            return Convert.ToBoolean(val);
        }
        return false;
    }

    /// <summary>
    /// A "$" name resolves to the stored value, or to 0 with a warning if it is missing. Otherwise
    /// the value is parsed as an int, then as a bool, then as a quoted string. Anything else
    /// returns null.
    /// </summary>
    public static object GetVariableValue(string var, Hashtable variables) {

        // Return the variable saved on the game
        if (var.Contains("$")) {

            if (!variables.ContainsKey(var)) {
                Debug.LogWarning(var + " : doesn't exist in variables. Please check it.");
                return 0;
            }


            return variables.GetValue(var);
        } else {
            int number = 0;

            // Or it's a number or string
            if (Int32.TryParse(var, out number)) {
                return number;
            }
            // Or is it a boolean?
            else if (var == "false" || var == "true") {

                return bool.Parse(var);
            }
            // Or is it a string so it has ""?
            else if (Regex.IsMatch(var, "\"|&quot;")) {

                return Regex.Replace(var, "\"|&quot;", string.Empty);
            }
        }

        return null;
    }

    // Start of ParsePassageLinks

    public static PassageLinksResult ParsePassageLinks(string text) {

        List<PassageLink> options = new List<PassageLink>();

        // Look for the first [[
        int firstI = text.IndexOf(@"[[", 0);

        // This checks if there's a decision at all
        if (firstI == -1) {
            // A passage without links still gets one choice, which leads to "gameover".
            options.Add(new PassageLink("[[Game Over->gameover]]"));
            return new PassageLinksResult(options, text);
        }

        // Now we gotta find the linebreak
        int endI = text.IndexOf(@"]]", firstI);

        // Keep checking if there's another [[
        while (firstI > -1) {

            // Get the decision
            string divert = text.Substring(firstI, (endI - firstI) + 2);

            // Add the decision to the options
            options.Add(new PassageLink(divert));

            // Remove it from the text and start again
            text = text.Remove(firstI, (endI - firstI) + 2);

            // Let's start by the beginning
            firstI = text.IndexOf(@"[[", 0);

            // Let's see if there's more options
            if (firstI > -1) {
                endI = text.IndexOf(@"]]", firstI);
            }

        }

        return new PassageLinksResult(options, text);

    }


    // Start of RPText

    // Splits the text by images and text
    public static List<string> SplitPassageText(string text) {

        // Normally we will have a description with images, so we need to separate it to introduce the images on the prefab
        MatchCollection images = Regex.Matches(text, @"\[");
        List<string> textAndImages = new List<string>();
        int lastIndex = 0;

        foreach (Match m in images) {
            // If this actually belongs to a previous image, we don't want to count it
            // I know it's a bit hacky
            if (m.Index < lastIndex) {
                continue;
            }

            // Figure out where the end is (next ) after this tag
            int last = text.IndexOf(@"]", m.Index);
            Match next = m.NextMatch();

            // Check if there's an another [ before this ] (i.e for nested [[ ]])
            if (next.Success && next.Index < last) {
                // The new ] is now the next ] after this one
                last = text.IndexOf(@"]", last + 1);
            }
           
            if (m.Index > lastIndex) {
                textAndImages.Add(text.Substring(lastIndex, m.Index - lastIndex));
            }

            lastIndex = last + 1;
            textAndImages.Add(text.Substring(m.Index, (last + 1) - m.Index));
        }

        if (lastIndex < text.Length) {
            textAndImages.Add(text.Substring(lastIndex, text.Length - lastIndex));
        }

        return textAndImages;
    }

    // Helper function to remove multiple empty lines
    public static string RemoveEmptyMultilines(string text) {
        // Three or more consecutive line-break characters become one blank line. "\r\n\r\n" counts
        // as four and is collapsed too.
        return Regex.Replace(text, @"[\r\n]{3,}", "\n\n");
    }

    // Helper function to get the name for an image url
    public static string ParseImageNameFromTag(string text, string matchValue) {
        // Leaves the lowercased name with the tag word, brackets and quotes removed.
        return Regex.Replace(text.Replace(matchValue, string.Empty), @"\]|\[|""|&quot;", string.Empty).Trim().ToLower();
    }

    /// <summary>
    /// Adds the amount to "$relation_" plus the name, clamped to 0..max. Max is 15 when no
    /// RelationController instance exists. Tag form: "[relation Clement 1]".
    /// </summary>
    public static string ParseSetRelation(string text, int startIndex, Hashtable variables) {

        int end = text.IndexOf(@"]", startIndex);

        string tag = text.Substring(startIndex, end - startIndex);
        string[] parsed = tag.Split(' ');

        string varName = "$relation_" + parsed[1];
        int amount = Convert.ToInt32(parsed[2]);

        int currentVal = variables.GetInt(varName);

        int maxRelation = RelationController.instance != null ? RelationController.instance.maxRelation : 15;

        if (currentVal + amount > maxRelation) {
            variables[varName] = maxRelation;
        }
        else if (currentVal + amount < 0)
        {
            variables[varName] = 0;
        }
        else
        {
            variables[varName] = currentVal + amount;
        }

        // "x" after "[" keeps the tag in the text for later display, but stops ParsePassageText
        // from applying it again.
        text = text.Insert(startIndex + 1, "x");

        return text;
    }

    public static string ParseSetDamage(string text, int startIndex, Hashtable variables) {

        int end = text.IndexOf(@"]", startIndex);

        string tag = text.Substring(startIndex, end - startIndex);
        string[] parsed = tag.Split(' ');

        // Subtracts the amount from "$planehp_" plus the part name. The result is not clamped and
        // can go below zero.
        variables["$planehp_" + parsed[1]] = variables.GetInt("$planehp_" + parsed[1]) - Convert.ToInt32(parsed[2]);

        text = text.Insert(startIndex + 1, "x");

        return text;
    }

    public static string ParseSetSkill(string text, int startIndex, Hashtable variables) {

        int end = text.IndexOf(@"]", startIndex);

        string tag = text.Substring(startIndex, end - startIndex);
        string[] parsed = tag.Split(' ');

        // Adds the amount to "$skill_" plus the name, also without a limit. Tokens are split on
        // single spaces, so extra spaces shift them.
        variables["$skill_" + parsed[1]] = variables.GetInt("$skill_" + parsed[1]) + Convert.ToInt32(parsed[2]);

        text = text.Insert(startIndex + 1, "x");

        return text;
    }

    // Helper function to figure out the values for the relation macro in format [{TAG} {VAR} {AMOUNT} {FLAVOUR}]
    public static RelationVariable ParseRelationFromTag(string text, string matchValue) {

        // The flavour is the quoted text; split[0] and split[1] are the name and amount, so the
        // flavour must come after them.
        matchValue = Regex.Replace(text.Replace(matchValue, string.Empty), @"\]|\[", string.Empty).Trim();
        string flavour = Regex.Match(matchValue, @"(""|&quot;){1}.*(""|&quot;){1}").Value;
        string regexFlavour = Regex.Replace(flavour, @"""|&quot;", string.Empty).XmlDecode();
        string[] split = matchValue.Split(' ');

        return new RelationVariable(split[0], Convert.ToInt32(split[1]), regexFlavour);

    }

    // Helper function to figure out the values for the damage macro in format [{TAG} {VAR} {AMOUNT}]
    public static DamageVariable ParseDamageFromTag(string text, string matchValue) {

        matchValue = Regex.Replace(text.Replace(matchValue, string.Empty), @"\]|\[", string.Empty).Trim();
        string[] split = matchValue.Split(' ');

        return new DamageVariable(split[0], Convert.ToInt32(split[1]));

    }


    // Helper function to figure out the values for the skill macro in format [{TAG} {VAR} {AMOUNT}]
    public static SkillVariable ParseSkillFromTag(string text, string matchValue) {

        matchValue = Regex.Replace(text.Replace(matchValue, string.Empty), @"\]|\[", string.Empty).Trim();
        string[] split = matchValue.Split(' ');

        return new SkillVariable(split[0], Convert.ToInt32(split[1]));

    }

    public static string ParseInlineImage(string text, int index) {

        // (inline: "image_small")
        string imgText = text.Substring(index, text.IndexOf(")", index) + 1 - index).Replace("(inline:", "<sprite=").Replace(")", ">").Replace(" ", string.Empty);

        text = text.Remove(index, text.IndexOf(")", index) + 1 - index);

        text = text.Insert(index, imgText);

        return text;
    }


    /// <summary>
    /// (size:100%)[warm] becomes &lt;size=100%&gt;warm&lt;/size&gt;. The bracket found is the first
    /// "[" after index, and its balanced "]" ends the span.
    /// </summary>
    public static string ParseSize(string text, int index) {

        int tagEnd = FindTagEndIndex(text, index);
        int tagStart = text.IndexOf("[", index) + 1;

        string open = text.Substring(index, tagStart - index);
        open = Regex.Replace(open, @"\(text-size:|\(size:", "<size=");
        // Replaces everything from ")" up to "[" with ">", dropping any text between them.
        open = Regex.Replace(open, @"\).*\[", ">");
        open = Regex.Replace(open, @" ", string.Empty);

        string close = text.Substring(tagStart, (tagEnd + 1) - tagStart);
        // Drops the closing "]"; the content keeps any nested brackets.
        close = close.Remove(close.Length - 1);
        close += "</size>";

        text = text.Remove(index, (tagEnd + 1) - index);
        // Close goes in first and open is then inserted at the same index, which puts open in
        // front of it.
        text = text.Insert(index, close);
        text = text.Insert(index, open);
        return text;
    }


    /// <summary>
    /// (#990100)[warm] and (color:#990100)[warm] both become &lt;#990100&gt;warm&lt;/color&gt;.
    /// </summary>
    public static string ParseColor(string text, int index) {
        int tagEnd = FindTagEndIndex(text, index);
        int tagStart = text.IndexOf("[", index) + 1;

        string open = text.Substring(index, tagStart - index);
        open = Regex.Replace(open, @"\(text-color:|\(color:", "<");
        open = Regex.Replace(open, @"\(#", "<#");
        open = Regex.Replace(open, @"\).*\[", ">");
        open = Regex.Replace(open, @" ", string.Empty);

        string close = text.Substring(tagStart, (tagEnd + 1) - tagStart);
        close = close.Remove(close.Length - 1);
        close += "</color>";

        text = text.Remove(index, (tagEnd + 1) - index);
        text = text.Insert(index, close);
        text = text.Insert(index, open);
        return text;
    }

    /// <summary>
    /// Returns the "]" that balances the first "[" at or after index. If the brackets never
    /// balance, it returns the first "]" after index, or -1.
    /// </summary>
    public static int FindTagEndIndex(string text, int index) {

        string substring = text.Substring(index, text.Length - index);
        MatchCollection matches = Regex.Matches(substring, @"\[|\]");
        int tagEnd = text.IndexOf("]", index);
        int bracketDepth = 0;

        foreach (Match m in matches) {

            if (m.Value == @"[") {
                bracketDepth++;
            } else if (m.Value == @"]") {
                bracketDepth--;
                if (bracketDepth == 0) {
                    tagEnd = index + m.Index;
                    break;
                }
            }
        }

        return tagEnd;
    }

    // Styles and markup
    public static string ReplaceStyleTags(string text) {
        // Bold runs before the entities are decoded below, so "&#39;&#39;" is still recognised as a
        // bold marker.
        text = ReplaceItalicTags(text);
        text = ReplaceBoldTags(text);
        text = ReplaceSupTags(text);

        text = text.XmlDecode();

        return text;
    }


    // Searches for the bold tags and replaces it with the correct HTML tags
    public static string ReplaceBoldTags(string text) {

        string patt = @"''|&#39;&#39;"; // Apostophe with a hexa code
        // Match indices refer to the unchanged original string, so startIndexOffset adds up the
        // growth from each replacement. For example, "''" becomes "<b>", a change of +1.
        Match openingOrClosing = Regex.Match(text, patt);
        int count = 1;
        int startIndexOffset = 0;

        // Have to re-run the regex for each tag, since we are changing the indexes each time we edit the string
        while (openingOrClosing.Success) {

            text = text.Remove(openingOrClosing.Index + startIndexOffset, openingOrClosing.Value.Length);

            // Markers alternate open/close; an odd count leaves the last tag open.
            if (count % 2 == 0) {
                text = text.Insert(openingOrClosing.Index + startIndexOffset, "</b>");
                startIndexOffset += "</b>".Length - openingOrClosing.Value.Length;
            } else {
                text = text.Insert(openingOrClosing.Index + startIndexOffset, "<b>");
                startIndexOffset += "<b>".Length - openingOrClosing.Value.Length;
            }

            count++;

            openingOrClosing = openingOrClosing.NextMatch();
        }


        return text;
    }

    public static string ReplaceItalicTags(string text) {
        string patt = @"//";
        Match openingOrClosing = Regex.Match(text, patt);
        int count = 1;
        int startIndexOffset = 0;

        // Have to re-run the regex for each tag, since we are changing the indexes each time we edit the string
        while (openingOrClosing.Success) {
            
            // "//" becomes "<i>" (+1) or "</i>" (+2); the offsets below follow those lengths.
            text = text.Remove(openingOrClosing.Index + startIndexOffset, patt.Length);

            if (count % 2 == 0) {
                text = text.Insert(openingOrClosing.Index + startIndexOffset, "</i>");
                startIndexOffset += 2;
            } else {
                text = text.Insert(openingOrClosing.Index + startIndexOffset, "<i>");
                startIndexOffset += 1;
            }

            count++;

            openingOrClosing = openingOrClosing.NextMatch();
        }


        return text;
    }


    public static string ReplaceSupTags(string text) {

        string patt = @"\^\^";
        Match carets = Regex.Match(text, patt);
        int count = 1;
        int startIndexOffset = 0;

        // Have to re-run the regex for each tag, since we are changing the indexes each time we edit the string
        while (carets.Success) {

            // "^^" becomes "<sup>" (+3) or "</sup>" (+4).
            text = text.Remove(carets.Index + startIndexOffset, 2);

            if (count % 2 == 0) {
                text = text.Insert(carets.Index + startIndexOffset, "</sup>");
                startIndexOffset += 4;
            } else {
                text = text.Insert(carets.Index + startIndexOffset, "<sup>");
                startIndexOffset += 3;
            }

            count++;

            carets = carets.NextMatch();
        }


        return text;
    }

    public static TextEffect ParseTextEffectFromTag(string text) {

        // [typewriter "The cajita"]
        // [typewriter "The cajita" 20]
        // [typewriter "The cajita" 5 40]

        string matchValue = Regex.Replace(text, @"\]|\[", string.Empty).Trim();

        // A quoted phrase of word characters, spaces and "/" is kept as one token. parsed[0] is
        // the tag word itself.
        MatchCollection matches = Regex.Matches(matchValue, @"\w+|(""|&quot;)[\/\w\s]*(""|&quot;)");
        string[] parsed = new string[matches.Count];
        int index = 0;

        foreach (Match m in matches) {
            string word = m.Value;

            parsed[index++] = Regex.Replace(word, @"""|&quot;", string.Empty);
        }

        TextEffect result = new TextEffect();


        // Only text
        if (parsed.Length == 3) {
            result = new TextEffect(parsed[1], parsed[2]);
        } else if (parsed.Length == 4) {
            int delay = 0;
            Int32.TryParse(parsed[3], out delay);
            result = new TextEffect(parsed[1], parsed[2], delay);
        } else if (parsed.Length == 5) {
            int delay = 0;
            Int32.TryParse(parsed[3], out delay);
            int duration = 0;
            Int32.TryParse(parsed[4], out duration);
            result = new TextEffect(parsed[1], parsed[2], delay, duration);
        }

        return result;

    }

    public static SoundEffect ParseSoundEffectFromTag(string text) {

        string matchValue = Regex.Replace(text, @"\]|\[", string.Empty).Trim();
        // Split on spaces, so a quoted sound name containing a space changes the token count.
        string[] parsed = matchValue.Split(' ');

        for (int i = 0; i < parsed.Length; i++) {
            parsed[i] = Regex.Replace(parsed[i], @"""|&quot;", string.Empty);
        }



        SoundEffect result = new SoundEffect();

        // Only action
        if (parsed.Length == 2) {
            // "[sound stop]" gives action "stop" with an empty sound. Any other single argument is
            // a sound played with the action "once".
            if(parsed[1] == "stop") {
                result = new SoundEffect(parsed[1], string.Empty);
            } else {
                result = new SoundEffect(parsed[1]);
            }
        } else if (parsed.Length == 3) {
            result = new SoundEffect(parsed[1], parsed[2]);
        }

        return result;
    }

    public static GestureEffect ParseGestureEffectFromTag(string text) {

        // [tap "left" gesture "left"]

        string matchValue = Regex.Replace(text, @"\]|\[", string.Empty).Trim();
        string[] parsed = matchValue.Split(' ');

        for (int i = 0; i < parsed.Length; i++) {
            parsed[i] = Regex.Replace(parsed[i], @"""|&quot;", string.Empty);
        }

        // Needs at least four tokens (tag, gesture, variable, image) or indexing throws.
        return new GestureEffect(parsed[1], parsed[2], parsed[3]);
    }


    public static AnimationEffect ParseAnimationEffectFromTag(string text) {

        // [animate left]

        string matchValue = Regex.Replace(text, @"\]|\[", string.Empty).Trim();
        string[] parsed = matchValue.Split(' ');

        for (int i = 0; i < parsed.Length; i++) {
            parsed[i] = Regex.Replace(parsed[i], @"""|&quot;", string.Empty);
        }

        // Needs at least three tokens (tag, action, trigger).
        return new AnimationEffect(parsed[1], parsed[2]);
    }


    public static TapEffect ParseTapEffectFromTag(string text) {

        // [tap "left"]

        string matchValue = Regex.Replace(text, @"\]|\[", string.Empty).Trim();
        string[] parsed = matchValue.Split(' ');

        for (int i = 0; i < parsed.Length; i++) {
            parsed[i] = Regex.Replace(parsed[i], @"""|&quot;", string.Empty);
        }

        // Needs at least two tokens (tag, trigger).
        return new TapEffect(parsed[1]);
    }

    // ^ End of RPText

    // ^ End of Parser

}

public struct PassageLinksResult {

    public List<PassageLink> links;
    public string text;

    public PassageLinksResult(List<PassageLink> links, string text) {

        this.links = links;
        this.text = text;

    }
}

public struct TextEffect {

    public string type;
    public string text;
    public int delay;
    public int duration;

    /// <summary>
    /// If not given, delay defaults to 2 and duration to 5.
    /// </summary>
    public TextEffect(string type, string text) {

        this.type = type;
        this.text = text;
        this.delay = 2;
        this.duration = 5;

    }

    public TextEffect(string type, string text, int delay) {

        this.type = type;
        this.text = text;
        this.delay = delay;
        this.duration = 5;

    }

    public TextEffect(string type, string text, int delay, int duration) {

        this.type = type;
        this.text = text;
        this.delay = delay;
        this.duration = duration;

    }

}

public struct SoundEffect {

    public string action;
    public string sound;

    public SoundEffect(string action, string sound) {

        this.action = action;
        this.sound = sound;

    }

    public SoundEffect(string sound) {

        this.action = "once";
        this.sound = sound;

    }

}

public struct GestureEffect {

    public string gesture;
    public string variable;
    public string image;

    public GestureEffect(string gesture, string variable, string image) {

        this.gesture = gesture;
        this.variable = variable;
        this.image = image;

    }

}

public struct AnimationEffect {

    public string action;
    public string trigger;

    public AnimationEffect(string action, string trigger) {

        this.action = action;
        this.trigger = trigger;

    }

}

public struct TapEffect {

    public string trigger;

    public TapEffect(string trigger) {

        this.trigger = trigger;

    }

}

public struct SkillVariable {

    public string variable;
    public int value;

    public SkillVariable(string variable, int value) {

        this.variable = variable;
        this.value = value;

    }

}

public struct DamageVariable {

    public string variable;
    public int value;

    public DamageVariable(string variable, int value) {

        this.variable = variable;
        this.value = value;

    }

}

public struct RelationVariable {

    public string variable;
    public int value;
    public string flavour;

    public RelationVariable(string variable, int value, string flavour) {

        this.variable = variable;
        this.value = value;
        this.flavour = flavour;

    }

}

public struct PassageTextResult {
    public string text;
    public int endIndex;
}
