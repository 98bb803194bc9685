// Stand-in for MonoTouch.MonoPInvokeCallbackAttribute (Xamarin.iOS SDK absent).
using System;

namespace MonoTouch
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class MonoPInvokeCallbackAttribute : Attribute
	{
		public Type DelegateType { get; }
		public MonoPInvokeCallbackAttribute(Type delegateType) { DelegateType = delegateType; }
	}
}
