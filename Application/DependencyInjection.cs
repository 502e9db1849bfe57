/*
 * Registers the application layer: AutoMapper with one profile and MediatR handlers found in this
 * assembly. The profile maps entities to the DTOs the UI and services use.
 */
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Telridor.VelteVio.Application.Features.Identity.DTOs;
using Telridor.VelteVio.Application.Features.PicklistSets.DTOs;
using Telridor.VelteVio.Application.Features.Tenants.DTOs;
using Telridor.VelteVio.Domain.Entities;
using Telridor.VelteVio.Domain.Identity;

namespace Telridor.VelteVio.Application;

public static class DependencyInjection
{
    public static IServiceCollection AddApplication(this IServiceCollection services)
    {
        services.AddAutoMapper(cfg => cfg.AddProfile<MappingProfile>());
        // Assembly scanning picks up every handler here, such as the document-created and sign-in
        // code handlers, with no per-handler registration.
        services.AddMediatR(cfg => cfg.RegisterServicesFromAssembly(typeof(DependencyInjection).Assembly));
        return services;
    }
}

public class MappingProfile : Profile
{
    public MappingProfile()
    {
        CreateMap<PicklistSet, PicklistSetDto>();
        CreateMap<Subscription, SubscriptionDto>();
        CreateMap<Tenant, TenantDto>();
        // Superior becomes a shallow DTO with only Id, UserName and DisplayName, so superiors of
        // superiors are not mapped. A user without a loaded Superior maps to null.
        CreateMap<ApplicationUser, ApplicationUserDto>()
            .ForMember(x => x.Superior, o => o.MapFrom(s => s.Superior == null ? null
                : new ApplicationUserDto { Id = s.Superior.Id, UserName = s.Superior.UserName!, DisplayName = s.Superior.DisplayName }));
    }
}
