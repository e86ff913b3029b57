// Stand-in for Unity (UnityEngine): the editor attributes src puts on its types and fields; they do nothing here.
using System;

namespace UnityEngine
{
    /// <summary>
    /// These constructors drop their arguments, which Unity's attributes keep in public fields such
    /// as header and min.
    /// </summary>
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public sealed class TextAreaAttribute : Attribute { }
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    public sealed class HideInInspector : Attribute { }
    public sealed class SelectionBaseAttribute : Attribute { }

    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }
}

namespace UnityEngine.Serialization
{
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
