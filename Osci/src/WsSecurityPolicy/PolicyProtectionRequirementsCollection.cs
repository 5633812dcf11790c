/*
 * Stores the protection requirements imported from policy at three scopes: one global set, one set
 * per operation and one set per message. Each getter creates an empty PolicyProtectionRequirements
 * the first time a scope is asked for and returns that same stored instance afterwards, so callers
 * fill it in place. Operations and messages are keyed by private surrogate classes whose equality
 * is built from names and direction. Separate description objects that describe the same operation
 * therefore map to one entry.
 */
using System.Collections.Generic;
using System.ServiceModel.Description;

namespace Osci.WsSecurityPolicy
{
    internal class PolicyProtectionRequirementsCollection
    {
        /// <summary>
        /// Keyed by operation identity plus message direction; see MessageDescriptionSurrogate.
        /// </summary>
        private readonly Dictionary<MessageDescriptionSurrogate, PolicyProtectionRequirements> _perMessage =
            new Dictionary<MessageDescriptionSurrogate, PolicyProtectionRequirements>();

        /// <summary>
        /// Keyed by operation name and its contract's name and namespace, not by the
        /// OperationDescription reference.
        /// </summary>
        private readonly Dictionary<OperationDescriptionSurrogate, PolicyProtectionRequirements> _perOperation =
            new Dictionary<OperationDescriptionSurrogate, PolicyProtectionRequirements>();

        private PolicyProtectionRequirements _global;

        public PolicyProtectionRequirements GetGlobalProtectionRequirements()
        {
            // Lazyload
            if (_global == null)
            {
                _global = new PolicyProtectionRequirements();
            }

            return _global;
        }

        public PolicyProtectionRequirements GetOperationProtectionRequirements(
            OperationDescription operation)
        {
            // Each lookup builds a fresh surrogate; the three keys match only because the
            // surrogate overrides Equals and GetHashCode.
            if (!_perOperation.ContainsKey(new OperationDescriptionSurrogate(operation)))
            {
                _perOperation[new OperationDescriptionSurrogate(operation)] = new PolicyProtectionRequirements();
            }
            return _perOperation[new OperationDescriptionSurrogate(operation)];
        }

        public PolicyProtectionRequirements GetMessageProtectionRequirements(
            OperationDescription operation, MessageDescription message)
        {
            // An operation's input and output messages differ in direction, so they get separate
            // entries; messages of the same operation and direction share one.
            if (!_perMessage.ContainsKey(new MessageDescriptionSurrogate(operation, message)))
            {
                _perMessage[new MessageDescriptionSurrogate(operation, message)] = new PolicyProtectionRequirements();
            }
            return _perMessage[new MessageDescriptionSurrogate(operation, message)];
        }

        private class OperationDescriptionSurrogate
        {
            private readonly string _name;
            private readonly string _contractName;
            private readonly string _contractNamespace;

            /// <summary>
            /// Copies the three strings at construction, so the key does not follow later changes
            /// to the description.
            /// </summary>
            public OperationDescriptionSurrogate(OperationDescription operation)
            {
                _name = operation.Name;
                _contractName = operation.DeclaringContract.Name;
                _contractNamespace = operation.DeclaringContract.Namespace;
            }

            public bool Equals(OperationDescriptionSurrogate other)
            {
                if (ReferenceEquals(null, other)) return false;
                if (ReferenceEquals(this, other)) return true;
                return Equals(other._name, _name) && Equals(other._contractName, _contractName) &&
                       Equals(other._contractNamespace, _contractNamespace);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                // The exact type check means an instance of a derived type never compares equal.
                if (obj.GetType() != typeof (OperationDescriptionSurrogate)) return false;
                return Equals((OperationDescriptionSurrogate) obj);
            }

            /// <summary>
            /// Combines the three string hashes by multiply-by-397 and XOR; for example, hashes 1,
            /// 2 and 3 give 1*397 = 397, 397^2 = 399, 399*397 = 158403, and 158403^3 = 158400.
            /// </summary>
            public override int GetHashCode()
            {
                int result = _name.GetHashCode();
                result = (result*397) ^ _contractName.GetHashCode();
                result = (result*397) ^ _contractNamespace.GetHashCode();
                return result;
            }

            public static bool operator ==(OperationDescriptionSurrogate left, OperationDescriptionSurrogate right)
            {
                // Static object.Equals handles null on either side and then calls the overridden
                // Equals.
                return Equals(left, right);
            }

            public static bool operator !=(OperationDescriptionSurrogate left, OperationDescriptionSurrogate right)
            {
                return !Equals(left, right);
            }
        }

        /// <summary>
        /// Key for one message: its operation's surrogate plus the message direction.
        /// </summary>
        private class MessageDescriptionSurrogate
        {
            private readonly OperationDescriptionSurrogate _operation;
            private readonly MessageDirection _direction;

            public MessageDescriptionSurrogate(OperationDescription operation, MessageDescription message)
            {
                _operation = new OperationDescriptionSurrogate(operation);
                _direction = message.Direction;
            }

            public bool Equals(MessageDescriptionSurrogate other)
            {
                if (ReferenceEquals(null, other)) return false;
                if (ReferenceEquals(this, other)) return true;
                return Equals(other._operation, _operation) && Equals(other._direction, _direction);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != typeof (MessageDescriptionSurrogate)) return false;
                return Equals((MessageDescriptionSurrogate) obj);
            }

            public override int GetHashCode()
            {
                // Same 397 mixing as the operation key, with the direction enum's hash as the
                // second term.
                return (_operation.GetHashCode()*397) ^ _direction.GetHashCode();
            }

            public static bool operator ==(MessageDescriptionSurrogate left, MessageDescriptionSurrogate right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(MessageDescriptionSurrogate left, MessageDescriptionSurrogate right)
            {
                return !Equals(left, right);
            }
        }
    }
}
