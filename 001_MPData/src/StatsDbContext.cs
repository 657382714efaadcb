// EF Core 5.x
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using MP.Data.DatabaseModels;

namespace MP.Data
{
    /// <summary>
    /// Has no members and does not derive from DbContext, so EF cannot use it as a context.
    /// </summary>
    public class StatsDbContext
    {
    }


}
