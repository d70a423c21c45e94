/*
 * Defines gateway messages, among them backend address data, a handshake string, two header-only
 * signals and a product ordering list.
 */
using System.Collections.Generic;
using Assets.Scripts.Shared;

namespace Assets.Scripts.Network.Messages
{
    /// <summary>
    /// Gives the address and port for the backend, both read-only from outside once the constructor
    /// has set them.
    /// </summary>
    public class MessageGatewayBackendData : Message
    {
        public string IpAddress { get; private set; }
        public ushort Port { get; private set; }

        public MessageGatewayBackendData(Header header, string ipAddress, ushort port)
            : base(header)
        {
            IpAddress = ipAddress;
            Port = port;
        }
    }

    /// <summary>
    /// Carries a gateway handshake string that only the constructor sets.
    /// </summary>
    public class MessageGatewayHandshake : Message
    {
        public MessageGatewayHandshake(Header header, string message)
            : base(header)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    /// <summary>
    /// Carries only a header, so its type alone carries its meaning.
    /// </summary>
    public class MessageGatewayMaintenance : Message
    {
        public MessageGatewayMaintenance(Header header)
            : base(header)
        {

        }
    }

    /// <summary>
    /// Carries only a header, so its type alone carries its meaning.
    /// </summary>
    public class MessageGatewayVersionUpgradeRequired : Message
    {
        public MessageGatewayVersionUpgradeRequired(Header header)
            : base(header)
        {
        }
    }

    /// <summary>
    /// Holds a list of product types kept in the order AddProduct is called.
    /// </summary>
    public class MessageProductsPresentationData : Message
    {
        public List<ProductTypeEnum> ProductsOrder;

        public MessageProductsPresentationData(Header header) : base(header)
        {
            // Ten is the starting capacity, not a maximum, and repeated types are kept.
            ProductsOrder = new List<ProductTypeEnum>(10);
        }

        public void AddProduct(ProductTypeEnum product)
        {
            ProductsOrder.Add(product);
        }
    }
}
