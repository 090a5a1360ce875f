/*
 * Scans once with index i. Whitespace is skipped, and the three symbol characters each become a
 * token. Anything else is read as a run of letters and matched against five words after
 * lowercasing.
 */
using System;
using System.Collections.Generic;

namespace BooleanLogicParser{
    /// <summary>
    /// Splits a condition such as "not (True and False) or True" into tokens. Words are read
    /// without regard to case; "!" is a negation. Anything else throws.
    /// </summary>
    public class Tokenizer {
        private readonly string text;

        public Tokenizer(string text) {
            this.text = text;
        }

        public List<Token> Tokenize() {
            var tokens = new List<Token>();
            int i = 0;
            while (i < text.Length) {
                char c = text[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '(') { tokens.Add(new OpenParenthesisToken()); i++; continue; }
                if (c == ')') { tokens.Add(new ClosedParenthesisToken()); i++; continue; }
                if (c == '!') { tokens.Add(new NegationToken()); i++; continue; }
                // A character that is neither a letter nor handled above gives an empty run, which
                // matches no case and throws, so each pass either advances i or ends the method.
                int start = i;
                while (i < text.Length && char.IsLetter(text[i])) i++;
                // Words need a break between them: "trueand" is one word and throws, while "true)"
                // splits at the parenthesis.
                switch (text.Substring(start, i - start).ToLowerInvariant()) {
                    case "true": tokens.Add(new TrueToken()); break;
                    case "false": tokens.Add(new FalseToken()); break;
                    case "and": tokens.Add(new AndToken()); break;
                    case "or": tokens.Add(new OrToken()); break;
                    case "not": tokens.Add(new NegationToken()); break;
                    default: throw new FormatException("Unexpected text at " + start + " in: " + text);
                }
            }
            return tokens;
        }
    }
}
