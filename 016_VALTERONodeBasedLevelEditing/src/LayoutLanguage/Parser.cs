/*
 * Turns a layout rule string into a tree of layout items built by the supplied factory. Tokenize
 * splits the text into names, numbers, parentheses and the operators * and %, and Parse walks
 * those tokens using a stack of open groups. A number sets the length of whatever comes next, and
 * part names are resolved through the translator delegate, which supplies the object and a default
 * length.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using VALTERO.NodeBasedLevelEditing.Layout1D;

namespace VALTERO.NodeBasedLevelEditing.LayoutLanguage
{
public class Parser
{
	private ILayoutFactory factory;
	private TranslatePartNameDelegate translator;

	public Parser(ILayoutFactory factory, TranslatePartNameDelegate translator)
	{
		this.factory = factory;
		this.translator = translator;
	}


	private struct Token
	{
		public enum TokenType
		{
			PartName,
			Length,
			ParenOpen,
			ParenClose,
			Repeat,
			Random,
			Separator,
		}

		public TokenType Type;
		public string Value;
	}

	/// <summary>
	/// Characters outside the recognised sets are skipped without any token.
	/// </summary>
	private IEnumerable<Token> Tokenize(string src)
	{
		//parenopen, parenclosed, length, repeat rand
		//name separator
		string partNameStartCharacters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
		string partNameCharacters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_";
		string lengthCharacters = "01234567890.-'";
		string whitespace = "\n\r\t ";

		for(int i = 0; i < src.Length; i++)
		{
			var c = src[i];
			
			if (whitespace.IndexOf(c) >= 0)
			{
				continue;
			}

			if (partNameStartCharacters.IndexOf(c) != -1)
			{
				//parse full word
				int s = i;
				while(i < src.Length && partNameCharacters.IndexOf(src[i]) != -1)
				{
					i++;
				}
				int e = i;

				yield return new Token{ Type = Token.TokenType.PartName, Value = src.Substring(s, e-s) };
				// Steps back one so that the for-loop increment lands on the first character after
				// the word.
				i--;
				continue;
			}

			// Digits, '.', '-' and the apostrophe together form one length token, so 2' and -0.5
			// each stay whole.
			if (lengthCharacters.IndexOf(c) >= 0)
			{
				//parse full length
				int s = i;
				while(i < src.Length && lengthCharacters.IndexOf(src[i]) != -1)
				{
					i++;
				}
				int e = i;

				yield return new Token{ Type = Token.TokenType.Length, Value = src.Substring(s, e-s) };
				i--;
				continue;
			}


			if (c == '(')
			{
				yield return new Token{ Type = Token.TokenType.ParenOpen };
			}
			else if (c == ')')
			{
				yield return new Token{ Type = Token.TokenType.ParenClose };
			}
			else if (c == '*')
			{
				yield return new Token{ Type = Token.TokenType.Repeat };
			}
			else if (c == '%')
			{
				yield return new Token{ Type = Token.TokenType.Random };
			}
			else if (c == ',')
			{
				yield return new Token{ Type = Token.TokenType.Separator };
			}
		}
	}

	private static float ParseInvariantFloat(string s)
	{
		return float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
	}

	public struct Part
	{
		public float Length;
		public object Obj;
	}
	public delegate Part TranslatePartNameDelegate(string name);

	public ILayoutItem Parse(string ruleString)
	{
		// Each stack entry holds the length given before a '(' and the item list that was being
		// filled outside it.
		var items = new Stack<KeyValuePair<LengthValue, List<ILayoutItem>>>();

		LengthValue? curLength = null;
		var curItems = new List<ILayoutItem>();
		
		foreach(var curToken in Tokenize(ruleString))
		{
			if (curToken.Type == Token.TokenType.Length)
			{
				var isRelative = curToken.Value[curToken.Value.Length-1] == '\'';
				if (isRelative)
				{
					curLength = LengthValue.R(ParseInvariantFloat(curToken.Value.Substring(0, curToken.Value.Length-1)));
				}
				else
				{
					curLength = LengthValue.A(ParseInvariantFloat(curToken.Value));
				}
			}
			else if (curToken.Type == Token.TokenType.PartName)
			{
				var part = translator(curToken.Value);

				// Without a preceding number, the part takes the absolute length that the
				// translator returned.
				if (!curLength.HasValue)
					curLength = LengthValue.A(part.Length);

				var lit = factory.MakeItem(curLength.Value, part.Obj);
				curItems.Add(lit);
				curLength = null;
			}
			else if (curToken.Type == Token.TokenType.Repeat)
			{
				// * and % wrap the last item built, so the number belongs between the item and the
				// operator: in 'wall 10*' the repeat gets A(10) and wall keeps its default length.
				// With no number, the repeat gets R(1).
				var lit = curItems[curItems.Count-1];
				curItems.RemoveAt(curItems.Count-1);
				if (!curLength.HasValue)
					curLength = LengthValue.R(1);
				curItems.Add(factory.MakeRepeat(curLength.Value, lit));
				curLength = null;
			}
			else if (curToken.Type == Token.TokenType.Random)
			{
				var lit = curItems[curItems.Count-1];
				curItems.RemoveAt(curItems.Count-1);
				if (!curLength.HasValue)
					curLength = LengthValue.R(1);
				curItems.Add(factory.MakeRandom(curLength.Value, lit));
				curLength = null;
			}
			else if (curToken.Type == Token.TokenType.ParenOpen)
			{
				if (!curLength.HasValue)
					curLength = LengthValue.R(1);

				items.Push(new KeyValuePair<LengthValue, List<ILayoutItem>>(curLength.Value, curItems));
				curItems = new List<ILayoutItem>();
				curLength = null;
			}
			else if (curToken.Type == Token.TokenType.ParenClose)
			{
				// Closing builds a group with the length saved at its opening and appends it to
				// the enclosing list; e.g. '3(a b)2'*' yields a repeat of weight 2 around a group
				// of absolute length 3 holding a and b.
				var prev = items.Pop();

				var lit = factory.MakeGroup(prev.Key, curItems.ToArray());

				curItems = prev.Value;
				curItems.Add(lit);
			}
		}

		// Separators produce no item, so commas are optional; several top-level items are wrapped
		// in a group of weight 1, and a rule with no items gives null.
		if (curItems.Count == 0)
			return null;
		else if (curItems.Count == 1)
			return curItems[0];
		else
			return factory.MakeGroup(LengthValue.R(1), curItems.ToArray());
	}
}
}
