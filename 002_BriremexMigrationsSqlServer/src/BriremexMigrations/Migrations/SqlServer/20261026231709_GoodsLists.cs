using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable
namespace Briremex.Migrations.SqlServer.Migrations {
    public partial class GoodsLists : Migration { }
}
