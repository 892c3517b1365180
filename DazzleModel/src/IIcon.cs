/*
 * An icon that can write itself into a given directory and reports a file name.
 */
namespace Dazzle.Model
{
    public interface IIcon
    {
        void WriteToFile(string directory);

        string Filename { get; }
    }
}
