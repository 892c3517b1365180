/*
 * Kind of resource with explicit values: None 0 through Document 3.
 */
namespace Dazzle.Model
{
    public enum ResourceType
    {
        None = 0,
        Application = 1,
        Desktop = 2,
        Document = 3
    }
}
