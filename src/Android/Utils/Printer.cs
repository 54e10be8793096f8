/*
 * Prints HTML by loading it into an off-screen WebView and, once the page has finished loading,
 * handing the view's print adapter to the system print service. Printer is a lazily created shared
 * instance that holds each PrintRequest from creation until its print job has begun.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Print;
using Android.Webkit;
using Org.Json;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Network;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace Paprika.Android.Utils
{
    public class Printer
    {
        /// <summary>
        /// Created on first access and then reused.
        /// </summary>
        public static Printer Shared => _Shared.Value;
        private static readonly Lazy<Printer> _Shared = new Lazy<Printer>(() => new Printer());

        /// <summary>
        /// The request is registered before loading starts because loading is asynchronous and
        /// printing begins later, from the page-finished callback.
        /// </summary>
        public void PrintHtml(Context context, string html, string documentName)
        {
            var request = new PrintRequest(context, html, documentName);
            AddRequest(request);
            request.Print();
        }

        /// <summary>
        /// Keeps each request referenced from AddRequest until BeginPrintJob removes it.
        /// </summary>
        List<PrintRequest> Requests = new List<PrintRequest>();
        public void AddRequest(PrintRequest request)
        {
            Requests.Add(request);
        }

        public void RemoveRequest(PrintRequest request)
        {
            Requests.Remove(request);
        }
    }

    public class PrintRequest
    {
        protected WebView WebView;
        protected string Html;
        protected string DocumentName;

        public PrintRequest(Context context, string html, string documentName)
        {
            Html = html;
            DocumentName = documentName;
            WebView = new WebView(context);
            // Allows the loaded HTML to reference local files.
            WebView.Settings.AllowFileAccess = true;
            ConfigureWebView();
        }

        /// <summary>
        /// Subclasses can override this to install a different client.
        /// </summary>
        protected virtual void ConfigureWebView()
        {
            WebView.SetWebViewClient(new PrintWebViewClient(this));
        }

        /// <summary>
        /// Empty attributes leave paper size and layout to the print dialog.
        /// </summary>
        protected virtual PrintAttributes CreatePrintAttributes()
        {
            return new PrintAttributes.Builder().Build();
        }

        public virtual void Print()
        {
            // Printing is triggered by OnPageFinished once this load completes, not by this call.
            WebView.LoadDataWithBaseURL(null, Html, "text/html", "utf-8", null);
        }

        /// <summary>
        /// Hands the loaded page to the print service under the document name, then drops the
        /// request from the shared list.
        /// </summary>
        public void BeginPrintJob()
        {
            var printManager = (PrintManager)WebView.Context.GetSystemService(Context.PrintService);
            var printAdapter = WebView.CreatePrintDocumentAdapter(DocumentName);
            var attributes = CreatePrintAttributes();
            printManager.Print(DocumentName, printAdapter, attributes);
            Printer.Shared.RemoveRequest(this);
        }

        private class PrintWebViewClient : WebViewClient
        {
            private PrintRequest Request;

            public PrintWebViewClient(PrintRequest request)
            {
                Request = request;
            }

            /// <summary>
            /// Any finished page load of this view starts the print job.
            /// </summary>
            public override void OnPageFinished(WebView view, string url)
            {
                Request.BeginPrintJob();
            }
        }
    }
}
