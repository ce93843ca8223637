/*
 * Declares two enums naming drawing-rule window kinds and compatibility modes; neither enum
 * carries any behaviour.
 */
using System.Xml.Schema;
using log4net;

namespace Cyvovo.Novapoint.Core
{
    public enum DrawingRuleType
    {
        /// <summary>
        /// Unknown is the first member, so it is the default value of an unassigned
        /// DrawingRuleType.
        /// </summary>
        Unknown,
        PlanWindow,
        CrossSectionWindow,
        LongSectionWindow,
        Window3D,
        All
    }

    public enum CompatibilityEnum
    {
        Backward,
        Forward,
        Exact,
        Both
    }
}
