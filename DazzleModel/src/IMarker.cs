namespace Dazzle.Model
{
    /// <summary>
    /// A small sign drawn on a tile; the client stores it without reading it.
    /// </summary>
    public interface IMarker
    {
    }
}
