using System;
using System.Linq;
using Android.App;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Paprika.Android;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Models;
using Xunit;

namespace App.Tests
{
    public class StartTests
    {
        // The phone starts the app (Application.OnCreate, then the main activity's OnCreate/OnStart/OnResume) and the
        // first screen, the recipe list, binds the recipes of the database.
        [Fact]
        public void StartShowsTheRecipesOfTheDatabase()
        {
            var name = "Start soup " + Guid.NewGuid().ToString("N");
            Repository.Recipes.Save(new Recipe { Name = name, Created = DateTime.Now });

            var activity = Host.Start(typeof(Resource).Assembly);
            try
            {
                Host.Run();
                var list = activity.FindViewById<Android.Views.View>(Resource.Id.recipes_list).FindViewById<RecyclerView>(Resource.Id.recyclerView);
                var names = Enumerable.Range(0, list.ChildCount).Select(i => list.GetChildAt(i).FindViewById<TextView>(Resource.Id.name).Text);
                Assert.Contains(name, names);
            }
            finally { Host.Stop(); }
        }
    }
}
