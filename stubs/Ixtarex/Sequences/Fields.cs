// Stand-in for the Ixtarex engine's sequence field types (engine library absent).
namespace Ixtarex.Sequences
{
    public abstract class SequenceField
    {
        protected SequenceField(string value)
        {
            Value = value;
        }

        public string Value { get; set; }

        public override string ToString() => Value;
    }

    public class InstanceField : SequenceField
    {
        public InstanceField(string value) : base(value) { }
        public static implicit operator InstanceField(string value) => new InstanceField(value);
    }

    public class ClassField : SequenceField
    {
        public ClassField(string value) : base(value) { }
    }

    public class PropertyField : SequenceField
    {
        public PropertyField(string value) : base(value) { }
    }

    public class CombinedPropertyField : SequenceField
    {
        public CombinedPropertyField(string value) : base(value) { }
    }

    public class MethodField : SequenceField
    {
        public MethodField(string value) : base(value) { }
    }

    public class EventField : SequenceField
    {
        public EventField(string value) : base(value) { }
    }

    public class EnumTypeField : SequenceField
    {
        public EnumTypeField(string value) : base(value) { }
    }

    public class EnumValueField : SequenceField
    {
        public EnumValueField(string value) : base(value) { }
    }
}
