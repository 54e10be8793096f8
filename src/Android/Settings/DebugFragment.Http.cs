using System.Net.Http;
using System.Threading.Tasks;

namespace Paprika.Android.Settings
{
 public partial class DebugFragment
 {
  /// <summary>
  /// Requests the sync server's address with a plain HttpClient; a failed request faults the task.
  /// </summary>
  async Task QueryHttp()
  {
   using (var client = new HttpClient())
   {
    await client.GetStringAsync(Paprika.Shared.Utils.Settings.SyncServerUrl);
   }
  }
 }
}
