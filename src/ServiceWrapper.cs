using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the client channel to the service valueB at the application server's base address
    /// valueA, over net.tcp, which carries the sessions that the contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(valueA + valueB));
            KnownTypesBehavior.Apply(factory.Endpoint);
            Channel = factory.CreateChannel();
        }
    }

    /// <summary>
    /// Mono ignores [ServiceKnownType] on synchronous operations. This serializer behavior adds
    /// the types each operation declares there, so that an object[] travels in an object slot.
    /// Used by the client channel and by the service host alike.
    /// </summary>
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        private readonly Type[] declaredTypes;

        private KnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            declaredTypes = operation.SyncMethod.GetCustomAttributes(typeof(ServiceKnownTypeAttribute), false)
                .Cast<ServiceKnownTypeAttribute>().Select(a => a.Type).ToArray();
        }

        public static void Apply(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation));
            }
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Concat(declaredTypes).ToList());
        }
    }
}
