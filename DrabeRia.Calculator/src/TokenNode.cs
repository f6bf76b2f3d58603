/*
 * Tree node holding one token; prefix operators use Left, while postfix operators and functions
 * use Right.
 */
namespace DrabeRia.Calculator
{
    public class TokenNode
    {
        public F_token Token { get; set; }
        public TokenNode Left { get; set; }
        public TokenNode Right { get; set; }
    }
}
