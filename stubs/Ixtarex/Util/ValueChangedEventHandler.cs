// Stand-in for the Ixtarex value-changed event delegate and its arguments (engine library absent).
using System;

namespace Ixtarex.Util
{
	public delegate void ValueChangedEventHandler<T>(object sender, ValueChangedEventArgs<T> e);

	public class ValueChangedEventArgs<T> : EventArgs
	{
		public T OldValue { get; }
		public T NewValue { get; }
		public ValueChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
	}
}
