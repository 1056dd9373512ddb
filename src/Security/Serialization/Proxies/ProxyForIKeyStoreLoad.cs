/*
 * Remotes the IKeyStoreLoad operations to a key store behind a terminal: opening, importing,
 * exporting, deleting, saving and labelling keys. Each method builds a request for the interface
 * and method name, adds the arguments one by one in parameter order and transacts it. Methods that
 * return a value read one result; void methods ignore the response.
 */
using Security.KeyStores;
using Security.Serialization;

namespace Security.Serialization.Proxies {
public class ProxyForIKeyStoreLoad : KeyStoreServiceClientProxy, Security.Interfaces.KeyStores.IKeyStoreLoad {
    /// <summary>
    /// The terminal and handle go to the base class, which provides CreateRequest and Transact.
    /// </summary>
    public ProxyForIKeyStoreLoad(Security.Interfaces.IRemotePrincipalTerminal terminal, string handle) : base(terminal,handle) {
    }

    /// <summary>
    /// Sends the key ID bytes and returns the Key found in the response.
    /// </summary>
    public Key Open (byte[] keyid)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IKeyStoreLoad),"Open");
        req.Set((object)keyid);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<Key>();
    }
    public Key OpenStatic (string label)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IKeyStoreLoad),"OpenStatic");
        req.Set((object)label);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<Key>();
    }
    /// <summary>
    /// Both this argument and Export's format are plain objects, so their types are not checked
    /// here.
    /// </summary>
    public Key LoadKey (object argument)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IKeyStoreLoad),"LoadKey");
        req.Set((object)argument);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<Key>();
    }
    public Key Import (Key hkey)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IKeyStoreLoad),"Import");
        req.Set((object)hkey);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<Key>();
    }
    public byte[] Export (Key key, object format)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IKeyStoreLoad),"Export");
        req.Set((object)key);
        req.Set((object)format);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<byte[]> ();
    }
    /// <summary>
    /// Delete, Save, SetExportable and RemoveLabel discard the response and return once Transact
    /// has returned.
    /// </summary>
    public void Delete (Key key)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IKeyStoreLoad),"Delete");
        req.Set((object)key);
        ServiceResponse rsp = this.Transact(req);
    }
    public void Save (Key key, string label)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IKeyStoreLoad),"Save");
        req.Set((object)key);
        req.Set((object)label);
        ServiceResponse rsp = this.Transact(req);
    }
    public void SetExportable (Key key, bool exportable)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IKeyStoreLoad),"SetExportable");
        req.Set((object)key);
        // The bool is sent as an object, like every other argument.
        req.Set((object)exportable);
        ServiceResponse rsp = this.Transact(req);
    }
    public bool IsExportable (Key key)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IKeyStoreLoad),"IsExportable");
        req.Set((object)key);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<bool> ();
    }
    public bool IsPersisted (Key key)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IKeyStoreLoad),"IsPersisted");
        req.Set((object)key);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<bool> ();
    }
    /// <summary>
    /// HasLabel sends key then label and returns the remote side's bool; RemoveLabel sends the same
    /// pair.
    /// </summary>
    public bool HasLabel (Key key, string label)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IKeyStoreLoad),"HasLabel");
        req.Set((object)key);
        req.Set((object)label);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<bool> ();
    }
    public void RemoveLabel (Key key, string label)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IKeyStoreLoad),"RemoveLabel");
        req.Set((object)key);
        req.Set((object)label);
        ServiceResponse rsp = this.Transact(req);
    }
}
}
