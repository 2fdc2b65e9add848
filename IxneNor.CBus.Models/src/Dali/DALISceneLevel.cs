/*
 * Wraps a single integer scene level with no range check.
 */
namespace IxneNor.CBus.Models.Dali
{
    public class DALISceneLevel
    {
        public int Level { get; set; }
    }
}
