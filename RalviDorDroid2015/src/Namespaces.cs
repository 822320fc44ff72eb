// Namespaces some files import that hold no classes: RalvidorFragment and
// TabBarAdapter import the first, VideoCell the second.
namespace RalviDor.Droid2015.Utilities { }
namespace RalviDor.Core.Utils { }
