/*
 * Single-string record; C# forbids a member named like its type, so the property is
 * TestRemoteConn1.
 */
namespace BELVARIA_API.Models
{
    public partial class TestRemoteConn
    {
        public string TestRemoteConn1 { get; set; }
    }
}
