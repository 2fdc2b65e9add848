/*
 * Keeps the dependent level properties of a DaliDevice within bounds after one of them is edited.
 * Dependencies (a parent property name mapped to child names) live in _childSet, and clamping
 * rules keyed by property name live in _predicateMap; the fluent DependencyFor and RuleFor
 * builders fill both. Cascade walks the graph depth-first from the edited property, runs each
 * child's rule and descends further only from a child whose rule changed the device.
 */
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq.Expressions;
using IxneNor.CBus.Core.Classes.Extensions;

namespace IxneNor.CBus.PropertyEditor.Validation
{
    public class DaliDeviceCascadeLevelLimits
    {
        private readonly IDictionary<string, IList<string>> _childSet =
            new Dictionary<string, IList<string>>();

        /// <summary>
        /// Maps a property name to a rule that may rewrite that property and returns true only when
        /// it did. That return value decides whether the cascade continues below the property.
        /// </summary>
        private readonly IDictionary<string, Func<DaliDevice, IList<string>, bool>> _predicateMap =
            new Dictionary<string, Func<DaliDevice, IList<string>, bool>>();

        /// <summary>
        /// Registers MinimumLevel and MaximumLevel as dependents of PhysicalMinimumLevel. No rules
        /// are added here, so unless RuleFor registers some, the cascade passes over those two
        /// without changing them.
        /// </summary>
        public DaliDeviceCascadeLevelLimits()
        {
            DependencyFor(nameof(DaliDevice.PhysicalMinimumLevel))
                .IncludeChildren(nameof(DaliDevice.MinimumLevel), nameof(DaliDevice.MaximumLevel));
        }

        /// <summary>
        /// Adjusts the hierarchy of properties from the the given `param` to be within the boundaries specified in the rule set
        /// </summary>
        /// <param name="device">DALI Device</param>
        /// <param name="paramName">Editing Param.</param>
        public void Cascade(DaliDevice device, string paramName) =>
            CascadeParam(device, paramName, new List<string>());

        /// <summary>
        /// Adjusts the hierarchy of properties from any of the given `param` to be within the boundaries specified in the rule set
        /// </summary>
        /// <param name="device">DALI Device</param>
        /// <param name="paramList">Editing Params.</param>
        public void Cascade(DaliDevice device, params string[] paramList)
        {
            if (paramList is null || paramList.Length == 0)
                throw new ArgumentException(nameof(paramList));

            // Each name is cascaded on its own, in the given order and with a fresh chain, so a
            // later name sees values that earlier ones already clamped.
            foreach (string param in paramList)
                Cascade(device, param);
        }

        /// <summary>
        /// The name is appended before the rule runs, so a rule sees its own name last. For
        /// example, editing PhysicalMinimumLevel calls MinimumLevel's rule with
        /// [PhysicalMinimumLevel, MinimumLevel].
        /// </summary>
        private void CascadeParam(DaliDevice device, string param, IList<string> paramCallChain, bool firstRun = true)
        {
            //Updates property to be within bounds if needed.
            paramCallChain.Add(param);

            // firstRun is true only for the edited property, whose rule is skipped so its value is
            // not clamped at the start. A property with no registered rule always passes on to its
            // children.
            if (!firstRun && _predicateMap.TryGetValue(param, out var ruleFunc))
            {
                bool hasModified = ruleFunc(device, paramCallChain);

                if (!hasModified)
                    return;
            }

            // Updates all Dependency Properties
            var children = _childSet.GetValueOrDefault(param, null)?? Array.Empty<string>();
            // Each child gets a copy of the chain so sibling branches never see each other's
            // names. Children are visited in the order IncludeChildren received them.
            foreach (string child in children)
                CascadeParam(device, child, new List<string>(paramCallChain), false);
        }

        /// <summary>
        /// Leaves the value untouched when it equals specialCase or when the bounds are inverted;
        /// otherwise it clamps the value into [lowerBound, upperBound]. For example, bounds 50 to
        /// 200 with special 0 keep 0, raise 30 to 50 and lower 220 to 200, returning true for the
        /// last two.
        /// </summary>
        private static bool ApplyInclusiveSpecialBounds(
            DaliDevice d,
            PropertyInfo propertyInfo,
            int lowerBound,
            int upperBound,
            int specialCase
        )
        {
            // The property holds an int, because RuleFor accepts only a bare property read in an
            // int-typed lambda.
            int value = (int)propertyInfo.GetValue(d)!;

            // Special Case:
            if (value == specialCase)
                return false;

            // Invalid inputs
            if (upperBound < lowerBound)
                return false;

            // Normal condition:
            if (lowerBound <= value && value <= upperBound)
                return false;

            if (value < lowerBound)
            {
                propertyInfo.SetValue(d, lowerBound);
                return true;
            }
            if (value > upperBound)
            {
                propertyInfo.SetValue(d, upperBound);
                return true;
            }

            throw new InvalidOperationException("Inclusive Bounds could not be applied to value");
        }

        /// <summary>
        /// Clamps the same way as the special form but has no exempt value; inverted bounds still
        /// leave the value as it is.
        /// </summary>
        private static bool ApplyInclusiveBounds(
            DaliDevice d,
            PropertyInfo propertyInfo,
            int lowerBound,
            int upperBound
        )
        {
            int value = (int)propertyInfo.GetValue(d)!;

            if (upperBound < lowerBound)
                return false;

            if (lowerBound <= value && value <= upperBound)
                return false;

            if (value < lowerBound)
            {
                propertyInfo.SetValue(d, lowerBound);
                return true;
            }
            if (value > upperBound)
            {
                propertyInfo.SetValue(d, upperBound);
                return true;
            }

            throw new InvalidOperationException("Inclusive Bounds could not be applied to value");
        }
        /// <summary>
        /// Raises a value below lowerBound to it: 3 with bound 10 becomes 10 and returns true.
        /// Values at or above the bound return false.
        /// </summary>
        private static bool ApplyInclusiveLowerBound(
            DaliDevice d,
            PropertyInfo propertyInfo,
            int lowerBound
        )
        {
            int value = (int)propertyInfo.GetValue(d)!;

            // no update when within bounds
            if (lowerBound <= value)
                return false;

            propertyInfo.SetValue(d, lowerBound);
            return true;
        }

        private static bool ApplyInclusiveUpperBound(
            DaliDevice d,
            PropertyInfo propertyInfo,
            int upperBound
        )
        {
            int value = (int)propertyInfo.GetValue(d)!;

            // no update when within bounds
            if (value <= upperBound)
                return false;

            propertyInfo.SetValue(d, upperBound);
            return true;
        }

        /// <summary>
        /// This is a bundled rule that Allows you to specify
        /// 1. That some property X (targeting parameter) should depend on some other properties Y (Child Parameters).
        /// 2. that you should directly/indirectly modify the other properties Y, during the updating of X.
        /// </summary>
        /// <param name="param">param at the head of the chain</param>
        /// <returns>Builder Object</returns>
        public DependencyForBuilder DependencyFor(params string[] param)
        {
            // Due to the recursive nature of the function, it will be best to only accept
            //     one parameter at a time for now.
            if (param is not null && param.Length == 1)
                return new DependencyForBuilder(this, param[0]);
            else
                throw new ArgumentException(nameof(param));
        }

        /// <summary>
        /// Accepts only a lambda whose body directly reads a property, such as d =&gt;
        /// d.MinimumLevel; a field, a method call or a converted value throws ArgumentException.
        /// The property's Name becomes the key in _predicateMap, so it must match the nameof
        /// strings given to DependencyFor.
        /// </summary>
        public RuleForBuilder RuleFor(Expression<Func<DaliDevice, int>> expression)
        {
            if (expression.Body is not MemberExpression memberExpression ||
                memberExpression.Member is not PropertyInfo propertyInfo)
            {
                throw new ArgumentException(nameof(expression));
            }

            return new RuleForBuilder(this, propertyInfo);
        }

        public class DependencyForBuilder
        {
            private DaliDeviceCascadeLevelLimits _parentRef;
            private string _param;

            public DependencyForBuilder(DaliDeviceCascadeLevelLimits parentRef, string param)
            {
                _param = param;
                _parentRef = parentRef;
            }

            public DaliDeviceCascadeLevelLimits IncludeChildren(params string[] childParams)
            {
                if (childParams != null && childParams.Length > 0)
                {
                    // Dictionary.Add throws ArgumentException if this parent already has children,
                    // so all children of one property must be given in a single call.
                    _parentRef._childSet.Add(_param, childParams);
                    return _parentRef;
                }
                else
                    throw new ArgumentException(nameof(childParams));
            }
        }

        public class RuleForBuilder
        {
            private DaliDeviceCascadeLevelLimits _parentRef;
            private PropertyInfo _propertyInfo;

            public RuleForBuilder(DaliDeviceCascadeLevelLimits parentRef, PropertyInfo propertyInfo)
            {
                _parentRef = parentRef;
                _propertyInfo = propertyInfo;
            }

            public DaliDeviceCascadeLevelLimits Enforce(Func<DaliDevice, IList<string>, bool> rule)
            {
                // The rule must return true when it changed the device, or the cascade stops here.
                // Registering a second rule for the same property throws, since Add rejects
                // duplicate keys.
                _parentRef._predicateMap.Add(_propertyInfo.Name, rule);
                return _parentRef;
            }

            public DaliDeviceCascadeLevelLimits EnforceInclusiveSpecialBounds(Func<DaliDevice, IList<string>, (int lower, int upper, int special)> boundsFunc)
            {
                // boundsFunc is called at cascade time, so the bounds come from the device as
                // earlier steps of the same cascade left it.
                _parentRef._predicateMap.Add(_propertyInfo.Name, (device, path) =>
                {
                    (int lowerBound, int upperBound, int specialCase) = boundsFunc(device, path);
                    return ApplyInclusiveSpecialBounds(device, _propertyInfo, lowerBound, upperBound, specialCase);
                });
                return _parentRef;
            }

            public DaliDeviceCascadeLevelLimits EnforceInclusiveBounds(Func<DaliDevice, IList<string>, (int lower, int upper)> boundsFunc)
            {
                _parentRef._predicateMap.Add(_propertyInfo.Name, (device, path) =>
                {
                    (int lowerBound, int upperBound) = boundsFunc(device, path);
                    return ApplyInclusiveBounds(device, _propertyInfo, lowerBound, upperBound);
                });
                return _parentRef;
            }

            public DaliDeviceCascadeLevelLimits EnforceInclusiveLowerBound(Func<DaliDevice, IList<string>, int> boundsFunc)
            {
                _parentRef._predicateMap.Add(_propertyInfo.Name, (device, path) =>
                {
                    int lowerBound = boundsFunc(device, path);
                    return ApplyInclusiveLowerBound(device, _propertyInfo, lowerBound);
                });
                return _parentRef;
            }

            public DaliDeviceCascadeLevelLimits EnforceInclusiveUpperBound(Func<DaliDevice, IList<string>, int> boundsFunc)
            {
                _parentRef._predicateMap.Add(_propertyInfo.Name, (device, path) =>
                {
                    int upperBound = boundsFunc(device, path);
                    return ApplyInclusiveUpperBound(device, _propertyInfo, upperBound);
                });
                return _parentRef;
            }
        }
    }
}
