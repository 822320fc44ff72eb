// Namespaces some files import that hold none of this part's classes: RalvidorFragment and
// TabBarAdapter import the first, VideoCell the second.
namespace RalviDor.Droid2015.Utilities { }
namespace RalviDor.Core.Utils { }
