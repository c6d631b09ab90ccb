/*
 * Shows the error page with a request identifier: the current Activity id if there is one, else
 * the ASP.NET Core trace identifier.
 */
using System.Diagnostics;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace AspNetCoreVueStarter.Pages
{
    public class ErrorModel : PageModel
    {
        public string RequestId { get; set; }

        /// <summary>
        /// False when OnGet found no identifier or an empty one, so the page can leave out the
        /// request id line.
        /// </summary>
        public bool ShowRequestId => !string.IsNullOrEmpty(RequestId);

        public void OnGet()
        {
            RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier;
        }
    }
}
