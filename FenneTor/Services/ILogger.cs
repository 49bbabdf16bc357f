/*
 * Platform sink for single lines of diagnostic text.
 */
namespace FenneTor
{
    public interface ILogger
    {
        void WriteLine(string message);
    }
}
