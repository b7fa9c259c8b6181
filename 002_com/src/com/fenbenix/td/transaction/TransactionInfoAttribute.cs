/*
 * Attribute placed on fields to describe a transaction: its request type, default result type,
 * optional processor type, retry settings and a critical flag.
 */
using System;

namespace com.fenbenix.td.transaction
{
    [AttributeUsage( AttributeTargets.Field, Inherited = false )]
    public class TransactionInfoAttribute : Attribute
    {
        /// <summary>
        /// Short form: the request type defaults to ServerAction and there is no processor type.
        /// </summary>
        public TransactionInfoAttribute( Type defaultResultType ) :
            this( typeof(ServerAction), defaultResultType, null )
        {
        }

        public TransactionInfoAttribute( Type requestType, Type defaultResultType, Type processorType )
        {
            DefaultResultType = defaultResultType;
            RequestType = requestType;
            ProcessorType = processorType;

            // Five failed attempts is the default limit, and it can be changed through the setter.
            MaxFailedAttempts = 5;
        }
        
        public Type RequestType { get; private set; }

        public Type DefaultResultType { get; private set; }

        public Type ProcessorType { get; private set; }

        public bool AvailableAttempts { get; set; }

        public int MaxFailedAttempts { get; set; }

        public bool IsCritical { get; set; }
    }
}
