using System;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    /// <summary>
    /// Every member defaults to null, so implementers override only the limits they supply.
    /// </summary>
    public interface ILevelSliderOptions
    {
        /// <summary>
        /// Observable of minimum value.
        /// </summary>
        /// <param name="levelSiderParamName">Must be public property name of level slider</param>
        /// <returns></returns>
        IObservable<int> Minimum(string levelSiderParamName) => null;

        /// <summary>
        /// Observable of maximum value
        /// </summary>
        /// <param name="levelSiderParamName">Must be public property name of level slider</param>
        /// <returns></returns>
        IObservable<int> Maximum(string levelSiderParamName) => null;

        /// <summary>
        /// If true slider will snap to cbus levels.
        /// </summary>
        /// <returns></returns>
        IObservable<bool> SnapToCbusLevels() => null;
    }
}
