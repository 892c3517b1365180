/*
 * Three-step level with explicit values: None 0, Recommended 1, Required 2.
 */
namespace Dazzle.Model
{
    public enum RecommendedMode
    {
        None = 0,
        Recommended = 1,
        Required = 2
    }
}
