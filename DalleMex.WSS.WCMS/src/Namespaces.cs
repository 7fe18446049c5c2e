// The pages and web parts name these namespaces in usings and use no type of them; the declarations let the
// usings resolve. DalleMex.WCMS.ListView is the list view code's namespace in an earlier form
// (DalleMex.Wcms.ListView.Core); the others belong to libraries that are not part of this suite.
namespace DalleMex.WCMS.ListView { }
namespace org.glaforge.i18n.io { }
namespace de.pta.Service.HNWCMS { }
namespace de.pta.Service.SiteUtl { }
