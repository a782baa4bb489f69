// Namespaces that the first commit's using lines name and that hold none of its classes yet.
namespace Oblelor.Controllers.Caisse { }
namespace Oblelor.Controllers.PaymentPage { }
namespace Oblelor.Controls { }
namespace Oblelor.Controls.YouTubeControl { }
namespace Oblelor.Controls.UploadFileControl2 { }
namespace Oblelor.Mail { }
namespace Oblelor.OblelorWeb { }
namespace Oblelor.Setup { }
namespace Oblelor.Interfaces { }
namespace Oblelor.Types { }
namespace Oblelor.Web { }
namespace Pos.Receipt { }
namespace Pos.Server { }
namespace Pos.Shared.Entities { }
namespace Pos.Shared.Entities.Bai { }
namespace LinqToSqlCore { }
namespace WebSite.CartOrder { }
