/*
 * Declares data-free token types for boolean expressions: negation, open and closed parentheses,
 * true and false values, and "and"/"or". A token's meaning lies only in its runtime type, so a
 * consumer can test a concrete class or a grouping base such as ParenthesisToken,
 * BooleanValueToken or OperandToken.
 */
namespace BooleanLogicParser{
    public abstract class Token {
        protected Token(){
        }
    }

    public class NegationToken: Token {
        public NegationToken() : base() {}
    }

    public class ParenthesisToken: Token {
        public ParenthesisToken() : base() { }
    }

    public class OpenParenthesisToken: ParenthesisToken {
        public OpenParenthesisToken() : base() { }
    }
    public class ClosedParenthesisToken: ParenthesisToken {
        public ClosedParenthesisToken() : base() { }
    }

    public class BooleanValueToken: Token { public BooleanValueToken() : base() { } }
    public class TrueToken: BooleanValueToken { public TrueToken() : base() { } }
    public class FalseToken: BooleanValueToken { public FalseToken() : base() { } }

    public class OperandToken: Token { public OperandToken() : base() { } }
    public class AndToken: OperandToken { public AndToken() : base() { } }
    public class OrToken: OperandToken { public OrToken() : base() { } }

}
