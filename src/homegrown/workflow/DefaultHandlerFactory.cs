/*
 * Builds decision and action handlers from a HandlerDefinition by loading the named type through
 * reflection and calling its public parameterless constructor. Every call creates a new instance.
 */
using System;
using homegrown.workflow.definition;

namespace homegrown.workflow 
{
	public class DefaultHandlerFactory : IHandlerFactory
	{
		public IDecisionHandler CreateDecisionHandler(HandlerDefinition handlerDefinition)
		{
			// The cast throws InvalidCastException if the created type does not implement
			// IDecisionHandler.
			return (IDecisionHandler) CreateInstance(handlerDefinition);
		}
		
		public IActionHandler CreateActionHandler(HandlerDefinition handlerDefinition)
		{
			return (IActionHandler) CreateInstance(handlerDefinition);
		}
		
		private object CreateInstance(HandlerDefinition handlerDefinition)
		{
			// A name that is not assembly-qualified is looked up only in the calling assembly and
			// mscorlib; a type that is not found gives the exception below.
			Type type = Type.GetType(handlerDefinition.TypeName);
			if (type == null) 
			{
				throw new InvalidOperationException("Unable to find type '" + handlerDefinition.TypeName + "'");
			}
			
			System.Reflection.ConstructorInfo constructorInfo = type.GetConstructor(Type.EmptyTypes);
			if (constructorInfo == null)
			{
				throw new InvalidOperationException("Type '" + handlerDefinition.TypeName + "' has no public parameterless constructor");
			}
			
			return constructorInfo.Invoke(new Object[]{});
		}
	}
}
