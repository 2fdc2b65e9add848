using System.Collections.Generic;
using IxneNor.CBus.PropertyEditor.Model;

namespace IxneNor.CBus.Commission.ViewModels
{
    /// <summary>
    /// Scene items are equal when they name the same group of the same application, so a pasted
    /// item is skipped when the scene already holds that group; level and ramp rate are ignored.
    /// </summary>
    public class SceneItemRowModelPasteComparer : IEqualityComparer<SceneItemRowModel>
    {
        public bool Equals(SceneItemRowModel? x, SceneItemRowModel? y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x is null || y is null) return false;
            return x.AppIndex == y.AppIndex && x.GroupAddress == y.GroupAddress;
        }

        public int GetHashCode(SceneItemRowModel obj)
        {
            int hash = 17;
            hash = hash * 23 + obj.AppIndex.GetHashCode();
            hash = hash * 23 + obj.GroupAddress.GetHashCode();
            return hash;
        }
    }
}
