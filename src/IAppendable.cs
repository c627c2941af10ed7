using System.Text;

/// <summary>
/// A record that writes its own save form into a shared builder.
/// </summary>
public interface IAppendable
{
    StringBuilder AppendTo(StringBuilder builder);
}
