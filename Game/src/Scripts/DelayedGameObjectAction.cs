/*
 * Builds the delayed action from data: a target GameObject, a member name and string parameters.
 * Whenever one of these changes, and at start, the name is looked up by reflection as both a
 * method and a property on the target's runtime type. Action then becomes a delegate that calls
 * the method with the parsed parameters and sets the property to the first one, for whichever was
 * found. Setup stops before Action is assigned when Created is false, the target or name is
 * missing, or a property is found but there is no value for it.
 */
using System;
using Ixtarex.Engine;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Templates;

namespace Game.Scripts
{
	[Ixtarex.Engine.Component("Scripts/DelayedGameObjectAction", false)]
	public class DelayedGameObjectAction : DelayedAction
	{
		private string actionName;
		private Ixtarex.Engine.GameObject target;
		private object[] parsedParameters;
		private MethodInfo method; //Gets action out of target GameObject
		private PropertyInfo property; //Gets action out of target GameObject
		private System.Action methodInvoke; // Gameobject action to invoke
		private System.Action propertySet; // Gameobject action to set

		public Ixtarex.Engine.GameObject Target
		{
			get => this.target;
			set
			{
				this.target = value;
				UpdateAction();
			}
		}

		List<string> parameters = new List<string>();

		public List<string> Parameters
		{
			get => this.parameters;
			set
			{
				this.parameters = value;
				// Parsing happens only here, so editing the existing list without reassigning it
				// leaves the parsed values unchanged.
				this.parsedParameters = this.ParseParameters();
				UpdateAction();
			}
		}

		public string ActionName
		{
			get => this.actionName;
			set
			{
				this.actionName = value;
				UpdateAction();
			}
		}

		public override void OnStart() => UpdateAction();

		private void UpdateAction()
		{
			// Setters called while Created is false do nothing; OnStart repeats the whole setup.
			if(Created == false || ValidateTargetAndActionName() == false)
			{
				return;
			}
			InitActionInfos();
			LogActionInfos();
			if(ValidateParsedParameters() == false)
			{ 
				return; 
			}
			InitActions();
			// Both delegates are combined, and each guards its own member with a null check, so a
			// name matching only a method or only a property still works.
			Action = methodInvoke + propertySet;
		}

		private bool ValidateTargetAndActionName()
		{
			if (Target == null)
			{
				LogError("Target is null");
				return false;
			}
			if (string.IsNullOrEmpty(ActionName))
			{
				LogError("ActionName is null or empty");
				return false;
			}
			return true;
		}

		private bool ValidateParsedParameters()
		{
			if (parsedParameters == null)
			{
				LogError("parsedParameters is null");
				return false;
			}
			if(property != null && parsedParameters.Any() == false)
			{
				LogError("parsedParameters is empty for propertySet");
				return false;
			}
			return true;
		}

		private void InitActionInfos()
		{
			var TargetType = Target.GetType();
			// Name-only lookup finds public members only.
			method = TargetType.GetMethod(ActionName);
			property = TargetType.GetProperty(ActionName);
		}

		private void LogActionInfos()
		{
			LogInfo("method is " + (method?.ToString() ?? "null"));
			LogInfo("property is " + (property?.ToString() ?? "null"));
		}

		private void InitActions()
		{
			methodInvoke = () =>
			{
				if (parsedParameters != null)
				{
					method?.Invoke(Target, parsedParameters);
				}
				else
				{
					LogError("parsedParameters is null");
				}
			};
			propertySet = () =>
			{
				if (parsedParameters != null && parsedParameters.Any())
				{
					property?.SetValue(Target, parsedParameters.First());
				}
				else
				{
					LogError("parsedParameters is empty");
				}
			};
		}

		/// <summary>
		/// A null list gives an empty array rather than null.
		/// </summary>
		private object[] ParseParameters() => parameters != null ? parameters.Select(parameter => ParseParameter(parameter)).ToArray() : new object[0];

		private object ParseParameter(string parameter)
		{
			// Int is tried first, so whole-number text such as "3" becomes an int; other numeric text becomes a float.
			if(int.TryParse(parameter, out int intParameter))
			{
				return intParameter;
			}
			else if(float.TryParse(parameter, out float floatParameter))
			{
				return floatParameter;
			}
			else if(bool.TryParse(parameter, out bool boolParameter)) 
			{
				return boolParameter;
			}
			else return parameter;
		}

		private void LogInfo(string message)
		{
		}

		private void LogError(string message)
		{
		}

		private string FormatLogMessage(string message) => GameObject.Name + ".DelayedGameObjectAction: " + message;
	}
}
