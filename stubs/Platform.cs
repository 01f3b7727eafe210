// Stand-in for the client platform's add-in, IoC, event-broker and remoting contracts: the attributes the
// host reads off an add-in, the event args it routes, the quote service interface, and the sign-in level.
using System;
using BRITEZA.DBY.Entity;

namespace BRITEZA.DBY.Entity.Interface
{
    public interface IStockQuote
    {
        bool IsAuthenicated { get; }
        void RequestMinuteData(ExchangeType exchange, string stockId, int date);
        void Request(int command, byte[] body);
    }

    public class ResponseData
    {
        public int Command;
        public bool Usable;
        public byte[] Body;
    }

    public class ResponseEventArgs<T> : EventArgs
    {
        public ResponseEventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; }
    }
}

namespace BRITEZA.DBY.AddIn
{
    [AttributeUsage(AttributeTargets.Class)]
    public class AddInPartAttribute : Attribute
    {
        public AddInPartAttribute(string name, string group, string author, string version, string date, string id)
        {
            Name = name;
            Id = id;
        }

        public string Name { get; }
        public string Id { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class AddInParameterAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Event)]
    public class LinkageEventPublicationAttribute : Attribute
    {
        public LinkageEventPublicationAttribute(string topic)
        {
            Topic = topic;
        }

        public string Topic { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class LinkageEventSubscriptionAttribute : Attribute
    {
        public LinkageEventSubscriptionAttribute(string topic)
        {
            Topic = topic;
        }

        public string Topic { get; }
    }

    /// <summary>The host window that shows documents (pages).</summary>
    public interface IAddInContainer
    {
        void LoadDocument(string document);
    }
}

namespace BRITEZA.DBY.IoC
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DependencyAttribute : Attribute
    {
    }
}

namespace BRITEZA.DBY.MVC.EventBroker
{
    [AttributeUsage(AttributeTargets.Method)]
    public class EventSubscriptionAttribute : Attribute
    {
        public EventSubscriptionAttribute(string topic)
        {
            Topic = topic;
        }

        public string Topic { get; }
    }

    public class DataEventArgs<T> : EventArgs
    {
        public DataEventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; }
    }
}

namespace BRITEZA.DBY.Remoting
{
    public interface IRemoting
    {
        Identity Identity { get; }
    }

    public class Identity
    {
        public UserRight Right { get; } = new UserRight();
    }

    public class UserRight
    {
        /// <summary>A paid entitlement; the sign-in stand-in answers 个人.</summary>
        public UserDataLevel DataLevel { get; set; }
    }

    /// <summary>
    /// Stand-in for the sign-in service. It answers the 个人 (personal) data level, the unpaid one;
    /// nothing but a test's own call sets another.
    /// </summary>
    public class Remoting : IRemoting
    {
        public Identity Identity { get; } = new Identity();
    }
}
