// Stand-in for the Ixtarex engine's enum, colour and property value blocks (engine library absent).
using System;
using System.Reflection;

namespace Ixtarex.Sequences.Blocks
{
    [SequenceBlock("Enum", "Value")]
    public class EnumBlock : ValueBlock
    {
        public EnumBlock()
        {
            AddResult("get", null);
        }

        [BlockProperty]
        public EnumTypeField EnumType { get; set; } = new EnumTypeField("");

        [BlockProperty(Exposable = true)]
        public EnumValueField Value { get; set; } = new EnumValueField("");

        public override Type DataType => Type.GetType(EnumType.Value ?? "") ?? typeof(Enum);

        public override object Get(IScriptContext context)
        {
            var type = Type.GetType(EnumType.Value ?? "");
            return type == null || string.IsNullOrEmpty(Value.Value) ? null : Enum.Parse(type, Value.Value);
        }
    }

    [SequenceBlock("Color", "Value")]
    public class ColorBlock : ValueBlock
    {
        public ColorBlock()
        {
            AddResult("get", typeof(System.Drawing.Color));
        }

        [BlockProperty(Exposable = true)]
        public System.Drawing.Color Value { get; set; }

        public override Type DataType => typeof(System.Drawing.Color);

        public override object Get(IScriptContext context) => Value;
    }

    // Reads the named property of the script owner.
    [SequenceBlock("Property", "Value")]
    public class PropertyBlock : ValueBlock
    {
        public PropertyBlock()
        {
            AddResult("get", null);
        }

        [BlockProperty(Exposable = true)]
        public CombinedPropertyField Property { get; set; } = new CombinedPropertyField("");

        public override object Get(IScriptContext context)
        {
            var owner = context.GetScriptOwner();
            return owner?.GetType().GetProperty(Property.Value ?? "", BindingFlags.Instance | BindingFlags.Public)?.GetValue(owner);
        }
    }
}
