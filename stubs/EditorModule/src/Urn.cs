// Stand-in for the editor's UniformResourceName library: the URN that names a plug-in or a document
// kind on the message bus. Only FromNss is called; two URNs with the same NSS are equal.
namespace UniformResourceName;

public sealed record Urn(string Nid, string Nss)
{
    public const string DefaultNid = "editor";

    public static Urn FromNss(string nss) => new(DefaultNid, nss);

    public override string ToString() => $"urn:{Nid}:{Nss}";
}
