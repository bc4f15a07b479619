/*
 * Bundles the process context and the handler factory that a state's Execute receives. The engine
 * builds a new one, with a new DefaultHandlerFactory, for each state it executes.
 */
namespace homegrown.workflow 
{
	public class DefaultProcessExecutionContext : IProcessExecutionContext
	{
		private readonly IProcessContext processContext;
		private readonly IHandlerFactory handlerFactory;
		
		public DefaultProcessExecutionContext(IProcessContext processContext, IHandlerFactory handlerFactory)
		{
			this.processContext = processContext;
			this.handlerFactory = handlerFactory;
		}
		
		public IProcessContext ProcessContext 
		{
			get 
			{
				return processContext;
			}
		}
		
		public IHandlerFactory HandlerFactory 
		{
			get 
			{
				return this.handlerFactory;
			}
		}
	}
}
