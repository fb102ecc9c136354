/*
 * Holds one line of text as a pair: its Tongue form and its English form.
 */
namespace NewtsBargain
{
    internal struct Line
    {
        public readonly string Tongue, English;
        public Line(string tongue, string english) { Tongue = tongue; English = english; }
    }
}
