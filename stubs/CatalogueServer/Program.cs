// Stand-in for the maker's catalogue server (not available here): serves the add-in's HTTP routes from catalogue.json.
// Address: first argument or CATALOGUE_SERVER_URL, default http://127.0.0.1:5080.
using CatalogueServer;

string url = args.FirstOrDefault() ?? Environment.GetEnvironmentVariable("CATALOGUE_SERVER_URL") ?? "http://127.0.0.1:5080";
CatalogueServerApp.Build(url, Path.Combine(AppContext.BaseDirectory, "catalogue.json")).Run();
