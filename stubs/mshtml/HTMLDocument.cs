// Stand-in for Internet Explorer's MSHTML interop assembly (Microsoft.mshtml), which no package
// registry serves and which exists on Windows only. It declares just the members that MainWindow
// calls, so that the program compiles elsewhere; on Windows the real assembly is referenced instead.
namespace mshtml
{
    public interface HTMLDocument
    {
        string title { get; set; }

        void focus();
    }
}
