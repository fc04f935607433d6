using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Description;
using System.Xml;

namespace CYVARO.RPA.IPC.Builder
{
    /// <summary>
    /// Hands each operation's known types (ServiceKnownType) to its serializer. Mono's formatter
    /// passes them only for asynchronous operations, so IRequestParams/IResponseResult could not
    /// carry their concrete types there.
    /// </summary>
    internal class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription operation;

        private KnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        /// <summary>
        /// Call once per contract, after the endpoint is added and before the host opens. Every
        /// operation's stock serializer behavior is swapped for this one.
        /// </summary>
        public static void Apply(ContractDescription contract)
        {
            foreach (var operation in contract.Operations)
            {
                // The stock behavior is removed first, so this one alone builds the operation's
                // serializers.
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation));
            }
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, Merge(knownTypes));
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, Merge(knownTypes));
        }

        private IList<Type> Merge(IList<Type> knownTypes)
        {
            // A null list counts as empty, and Union drops duplicates, so a type that both lists
            // hold appears once.
            return (knownTypes ?? new List<Type>()).Union(operation.KnownTypes).ToList();
        }
    }
}
