// Host glue for Mono's WCF (the replacement for IIS), not part of the service: Mono runs each
// operation on its own thread, where HttpContext.Current is null, and answers an operation that
// returns Task<T> with the serialized Task. This service behavior, registered in Web.config,
// sets HttpContext.Current for each call and answers Task<T> operations with the task's result.
using System;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading.Tasks;
using System.Web;

namespace EraRestService.Host
{
    public class MonoHostBehavior : BehaviorExtensionElement, IServiceBehavior
    {
        public override Type BehaviorType => typeof(MonoHostBehavior);

        protected override object CreateBehavior() => new MonoHostBehavior();

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>Runs before webHttp builds its formatters: a Task&lt;T&gt; operation is described as returning T.</summary>
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (OperationDescription operation in serviceDescription.Endpoints.SelectMany(e => e.Contract.Operations))
            {
                Type resultType = TaskResultType(operation.SyncMethod ?? operation.TaskMethod);
                if (resultType != null)
                    operation.Messages[1].Body.ReturnValue.Type = resultType;
            }
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers.OfType<ChannelDispatcher>())
            {
                foreach (EndpointDispatcher endpointDispatcher in channelDispatcher.Endpoints)
                {
                    foreach (DispatchOperation operation in endpointDispatcher.DispatchRuntime.Operations)
                    {
                        operation.CallContextInitializers.Add(new HttpContextInitializer());
                        MethodInfo method = serviceDescription.ServiceType.GetMethod(operation.Name);
                        if (TaskResultType(method) != null)
                            operation.Invoker = new TaskResultInvoker(operation.Invoker);
                    }
                }
            }
        }

        private static Type TaskResultType(MethodInfo method)
        {
            Type returnType = method?.ReturnType;
            return returnType != null && returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>) ? returnType.GetGenericArguments()[0] : null;
        }

        /// <summary>Sets HttpContext.Current to the HttpContext of the request being answered.</summary>
        private class HttpContextInitializer : ICallContextInitializer
        {
            public object BeforeInvoke(InstanceContext instanceContext, IClientChannel channel, Message message)
            {
                HttpContext previous = HttpContext.Current;
                object requestContext = OperationContext.Current?.RequestContext;
                object context = Field(requestContext, "context");
                if (Field(context, "ctx") is HttpContext httpContext)
                    HttpContext.Current = httpContext;
                return previous;
            }

            public void AfterInvoke(object correlationState)
            {
                HttpContext.Current = correlationState as HttpContext;
            }

            private static object Field(object instance, string name)
            {
                for (Type type = instance?.GetType(); type != null; type = type.BaseType)
                {
                    FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    if (field != null)
                        return field.GetValue(instance);
                }
                return null;
            }
        }

        /// <summary>Invokes the operation and answers with the result of the task it returns.</summary>
        private class TaskResultInvoker : IOperationInvoker
        {
            private readonly IOperationInvoker _inner;

            public TaskResultInvoker(IOperationInvoker inner)
            {
                _inner = inner;
            }

            public bool IsSynchronous => true;

            public object[] AllocateInputs() => _inner.AllocateInputs();

            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                object result = _inner.Invoke(instance, inputs, out outputs);
                return result is Task task ? task.GetType().GetProperty("Result").GetValue(task) : result;
            }

            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state) => throw new NotSupportedException();

            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result) => throw new NotSupportedException();
        }
    }
}
