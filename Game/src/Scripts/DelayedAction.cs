/*
 * Runs a stored Action once when the inherited delay ends and then removes itself. When
 * actionOnDestroy is set, the action also runs if the component is destroyed before the delay
 * ends. ActionMethodFullName renders the delegate's method with its class and typed parameters.
 */
using System;
using System.Reflection;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Game.Scripts
{
	[Ixtarex.Engine.Component("Scripts/DelayedAction", true)]
	public class DelayedAction : DelayedComponent
	{
		public Action Action { get; protected set; } = null;
		bool actionOnDestroy = false;

		[System.ComponentModel.Browsable(true)]
		public string ActionMethodFullName => Action == null ? string.Empty : GetActionInfo();

		protected override void OnDestroy()
		{
			if (this.actionOnDestroy)
			{
				Action?.Invoke();
			}
		}

		/// <summary>
		/// Init ignores repeat calls, so on an already initialized component the first delay and
		/// action are kept.
		/// </summary>
		public static DelayedAction AddComponent(GameObject gameObject, Time delay, Action action, bool actionOnDestroy = default)
		{
			var component = gameObject.AddComponent<DelayedAction>();
			component.Init(delay, action, actionOnDestroy);
			return component;
		}

		public void Init(Time delay, Action action, bool actionOnDestroy = default)
		{
			if (this.IsInitialized)
			{
				return;
			}

			this.Action = action;
			this.actionOnDestroy = actionOnDestroy;
			this.Init(delay);
		}

		protected override void OnDelayEnded()
		{
			// Clearing the flag first keeps OnDestroy from running the action a second time.
			this.actionOnDestroy = false;
			Action?.Invoke();
			this.GameObject?.RemoveComponent(this);
		}

		string GetActionInfo()
		{
			var methodInfo = Action.Method;
			var methodName = methodInfo.Name;
			var methodClassName = methodInfo.ReflectedType.FullName;
			var arguments = GetActionParameterInfos();
			var info = $"{methodClassName}.{methodName}({arguments})";
			return info;
		}

		string GetActionParameterInfos()
		{
			return GetFormattedParameterInfo(Action.Method.GetParameters());
		}

		string GetFormattedParameterInfo(ParameterInfo[] parameterInfos)
		{
			// Each parameter becomes "type, name" and they are joined by a bare comma, e.g.
			// "System.Int32, count,System.String, label".
			var formatedParameterInfos = parameterInfos.Select(parameterInfo => $"{parameterInfo.ParameterType}, {parameterInfo.Name}");
			return string.Join(",", formatedParameterInfos.ToArray());
		}
	}
}
