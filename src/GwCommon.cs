
/*
 * Wraps a single untyped result, which callers cast to whatever type they expect.
 */
namespace Nortaza.Gateway
{   
    public class CmdRslt
    {
        public object Data { get; set; }
    }
}
