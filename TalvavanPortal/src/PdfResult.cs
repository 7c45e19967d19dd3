/*
 * An MVC result that writes its bytes as the whole response body, with the PDF content type and an
 * inline Content-Disposition.
 */
using System.Web.Mvc;

namespace TalvavanPortal
{
    /// <summary>
    /// Shows PDF bytes in the browser under the given file name.
    /// </summary>
    public class PdfResult : ActionResult
    {
        private readonly byte[] content;
        private readonly string fileName;

        public PdfResult(byte[] content, string fileName)
        {
            this.content = content;
            this.fileName = fileName;
        }

        public override void ExecuteResult(ControllerContext context)
        {
            context.HttpContext.Response.ContentType = "application/pdf";
            // "inline" makes the browser display the PDF rather than download it, and the quoted
            // name is offered if the user saves it.
            context.HttpContext.Response.AddHeader("Content-Disposition", "inline; filename=\"" + fileName + "\"");
            context.HttpContext.Response.BinaryWrite(content);
        }
    }
}
