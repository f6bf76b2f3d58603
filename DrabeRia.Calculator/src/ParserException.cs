using System;

namespace DrabeRia.Calculator
{
    /// <summary>
    /// Thrown by Parser on a syntax error; Token is the offending token, with its Position and
    /// Formula text.
    /// </summary>
    public class ParserException : Exception
    {
        public F_token Token { get; private set; }

        public ParserException(string message, F_token token) : base(message)
        {
            Token = token;
        }
    }
}
