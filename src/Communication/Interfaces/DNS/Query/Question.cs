namespace Communication.Interfaces.DNS.Query {

  /// <summary>
  /// One entry of a message's question section: name, record type and class asked for.
  /// </summary>
  public class Question {
    public string Name;
    public DnsType Type;
    public DnsClass Class;

    public Question( string name, DnsType type, DnsClass cls ) {
      Name = name;
      Type = type;
      Class = cls;
    }

    public override string ToString() => Name + " " + Type + " " + Class;
  }
}
