/*
 * Serves usage statistics by running AdminService inside ServiceAdapter.Execute. Each call gets a
 * fresh authenticated connection, a timing scope and the adapter's logger.
 */
using QdbAdminService;
using QdbInterfaces;
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.AdminService;


namespace Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory.Adapter;

public class AdminServiceAdapter : ServiceAdapter, IAdminService
{
    public AdminServiceAdapter(IServiceConnectionFactory serviceConnectionFactory) : base(serviceConnectionFactory)
    {
    }


    public UsageInformation GetUsageStatistics()
    {
        return Execute((connection, security, timing) =>
        {
            // The timing argument is not passed on to AdminService here.
            var adminService = new AdminService(connection, security, Log, null);

            return adminService.GetUsageStatistics();
        });
    }
}
