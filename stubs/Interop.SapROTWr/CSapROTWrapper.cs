// Stand-in for Interop.SapROTWr.dll: the COM interface of SAP GUI's Running Object Table wrapper
// (saprotwr.dll). Both SapGuiNode classes create it from its CLSID (Marshal.GetTypeFromCLSID) and ask it
// for SAP GUI's ROT entry; only a Windows machine with SAP GUI registers that class, so there is nothing
// here to answer the call.
namespace Interop.SapROTWr
{
    public interface CSapROTWrapper
    {
        /// <summary>The object registered in the Running Object Table under the entry's name.</summary>
        object GetROTEntry(string Name);
    }
}
