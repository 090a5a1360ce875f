/*
 * Evaluates while it parses, with no tree: Parse resets the shared position field and calls
 * ParseOr, which calls ParseAnd, which calls ParseValue, each layer moving position past the
 * tokens it consumes. This nesting gives the precedence, so "true or false and false" is read as
 * true or (false and false) = true.
 */
using System;
using System.Collections.Generic;

namespace BooleanLogicParser{
    /// <summary>
    /// Evaluates the tokens: "and" binds tighter than "or", "not" applies to the value or
    /// parenthesised group after it. A malformed expression throws.
    /// </summary>
    public class Parser {
        private readonly List<Token> tokens;
        private int position;

        public Parser(List<Token> tokens) {
            this.tokens = tokens;
        }

        public bool Parse() {
            position = 0;
            bool result = ParseOr();
            // ParseOr stops at the first token it cannot use, so leftovers are rejected here: for
            // [True, ClosedParenthesis] it returns with position 1, and this throws.
            if (position != tokens.Count) throw new FormatException("Unexpected token at " + position);
            return result;
        }

        private bool ParseOr() {
            bool value = ParseAnd();
            while (position < tokens.Count && tokens[position] is OrToken) {
                position++;
                // The right side is parsed before it is combined, so its tokens are consumed even
                // when value is already true; value || ParseAnd() would skip them.
                bool right = ParseAnd();
                value = value || right;
            }
            return value;
        }

        private bool ParseAnd() {
            bool value = ParseValue();
            while (position < tokens.Count && tokens[position] is AndToken) {
                position++;
                bool right = ParseValue();
                value = value && right;
            }
            return value;
        }

        private bool ParseValue() {
            if (position >= tokens.Count) throw new FormatException("Missing value");
            Token token = tokens[position++];
            if (token is TrueToken) return true;
            if (token is FalseToken) return false;
            if (token is NegationToken) return !ParseValue();
            if (token is OpenParenthesisToken) {
                bool value = ParseOr();
                if (position >= tokens.Count || !(tokens[position++] is ClosedParenthesisToken)) throw new FormatException("Missing )");
                return value;
            }
            throw new FormatException("Unexpected token at " + (position - 1));
        }
    }
}
