// Stand-in for the cloud sync server the app talks to: accounts, the sync API that ApiClient calls, photo files,
// the push socket that tells an account's devices to sync, and recipe parsing from a page's HTML.
// Run: dotnet SyncServer.dll --urls http://127.0.0.1:PORT [--data FOLDER]  (without --data all data stays in memory)
SyncServer.SyncServerApp.Create(args).Run();
