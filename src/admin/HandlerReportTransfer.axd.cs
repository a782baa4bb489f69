/*
 * Streams a JSON table of stock transfers between two stores over a date range, with one row per
 * transferred line. Each row holds a cost breakdown and taxes computed from the cached product.
 * The handler routes to itself and is reused across requests, so it keeps no per-request state in
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Routing;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.Serialization.Json;
using Pos.Shared;
using WebSite;
using Oblelor.Api;
using Oblelor.Admin.Api.Reports;

namespace WebSite.Admin
{
  public class ReportTransferHander : IHttpHandler, IRouteHandler, IReadOnlySessionState, IRequiresSessionState, IAjaxHandler
  {
    public string HandlerPath => "admin/ReportTransfer.axd";

    public bool IsReusable
    {
      get
      {
        return true;
      }
    }

    public void ProcessRequest(HttpContext context)
    {
      try
      {
        context.Response.ContentType = "text/json";
        var result = new DataTableJsonResponseObject();
        result.aaData = new List<object[]>();
        // Store ids that are missing or unparsable fall back to the default values given in these
        // two calls.
        var idStoreFrom = Util.StrToInt(context.Request.QueryString["idStoreFrom"], 1);
        var idStoreTo = Util.StrToInt(context.Request.QueryString["idStoreTo"], 3);
        // Access to either store is enough. Without access to either, the handler returns before
        // writing any body.
        if (!SessionVariable.HasAccess(idStoreFrom) && !SessionVariable.HasAccess(idStoreTo))
        {
          return;
        }

        AdminReportUtil.GetDateFromTo(context, out var from, out var to, AdminReportDefaultTimeFrame.ThisMonth, true);
        var transactions = Transaction.FindTransfer(from, to, idStoreFrom, idStoreTo);
        foreach (var t in transactions)
        {
          foreach (var line in t.Lines)
          {
            var prod = Product.Cache(line.IdProduct);
            if (prod == null)
            {
              // An unknown product still produces a row with all 16 columns, using zero costs and
              // the line's own code and description, so column positions stay aligned.
              result.aaData.Add(new object[] { t.Id, t.DateCreated, line.Qty, 0, 0, 0, 0, 0, 0, 0, 0, line.ProductCode, null, null, line.Desc, null });
            }
            else
            {
              // The tax comes from the line's product when there is one; otherwise it is the tax
              // returned by Tax.Select('S').
              var tax = line.Product?.GetTax() ?? Tax.Select('S');
              // Costs scale with quantity. For example, CostTotal 10 and Qty 3 give 30, and the
              // last amount column is 30 plus both taxes.
              var costTotalAll = prod.CostTotal * line.Qty;
              var tax1 = tax.Tax1For(costTotalAll);
              var tax2 = tax.Tax2For(costTotalAll);
              result.aaData.Add(new object[] { t.Id, t.DateCreated, line.Qty, prod.CostMaterial, prod.CostTransport, prod.CostLabor, prod.CostTotal, costTotalAll, tax1, tax2, costTotalAll + tax1 + tax2, prod.Code, prod.TaxCodeNotNull, prod.CategoryStr, prod.Title, prod.CategoryBrandStr });
            }
          }
        }
        DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(DataTableJsonResponseObject));
        ser.WriteObject(context.Response.OutputStream, result);
      }
      catch (Exception ex)
      {
        ExceptionLog.Log(GetType().ToString(), ex);
        throw;
      }
    }

    public IHttpHandler GetHttpHandler(RequestContext requestContext)
    {
      return this;
    }
  }
}
