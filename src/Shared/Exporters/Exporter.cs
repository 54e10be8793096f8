/*
 * Base for exporters that holds progress counters and a cancellation token. Setting either counter
 * immediately reports both current values to the optional callback, so subclasses report progress
 * just by assigning TotalRecipes and incrementing ProcessedRecipes. CheckForCancellation throws
 * OperationCanceledException once the token is cancelled; an unset token never cancels.
 */
using System.Threading;
using Paprika.Shared.Models;

namespace Paprika.Shared.Exporters
{
    public class Exporter
    {
        public interface ProgressCallback
        {
            void ExportProgress(int processedRecipes, int totalRecipes);
        }

        int _processedRecipes = 0;
        public int ProcessedRecipes
        {
            get { return _processedRecipes; }
            set
            {
                _processedRecipes = value;
                Callback?.ExportProgress(_processedRecipes, _totalRecipes);
            }
        }

        int _totalRecipes = 0;
        public int TotalRecipes
        {
            get { return _totalRecipes; }
            set
            {
                _totalRecipes = value;
                Callback?.ExportProgress(_processedRecipes, _totalRecipes);
            }
        }

        public ProgressCallback Callback { get; set; }

        public CancellationToken CancellationToken { get; set; }

        protected void CheckForCancellation()
        {
            CancellationToken.ThrowIfCancellationRequested();
        }
    }
}
