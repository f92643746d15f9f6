/*
 * Wires the absence feature into a dependency registrator. Register runs the time-off group and
 * then the sick-leave group, and each group can also be called alone. Each group adds its
 * repository, its list and new-entry view models paired with their views, and a keyed entity
 * loader.
 */
using CyveTix.App.Helpers;
using TorveDor.Absence.Helpers;
using TorveDor.Absence.Repositories;
using TorveDor.Absence.ViewModels;
using TorveDor.Absence.Views;
using System;

namespace TorveDor.Absence
{
    public static class AbsenceModule
    {
        public static void Register(IDependencyRegistrator registrator)
        {
            RegisterTimeOff(registrator);
            RegisterSickLeave(registrator);
        }

        public static void RegisterTimeOff(IDependencyRegistrator registrator)
        {
            registrator.Register<ITimeOffRepository, TimeOffRepository>();

            registrator.RegisterViewModel<ITimeOffListViewModel, TimeOffListViewModel, TimeOffListView>();
            registrator.RegisterViewModel<INewTimeOffViewModel, NewTimeOffViewModel, NewTimeOffView>();

            // The same AbsenceRequestLoader type backs both groups, so the service key ("TimeOff"
            // here, "SickLeave" below) is what tells the two IEntityLoader<Guid> registrations
            // apart.
            registrator.Register<IEntityLoader<Guid>, AbsenceRequestLoader>(serviceKey: "TimeOff");
        }

        public static void RegisterSickLeave(IDependencyRegistrator registrator)
        {
            registrator.Register<ISickLeaveRepository, SickLeaveRepository>();

            registrator.RegisterViewModel<ISickLeaveListViewModel, SickLeaveListViewModel, SickLeaveListView>();
            registrator.RegisterViewModel<INewSickLeaveViewModel, NewSickLeaveViewModel, NewSickLeaveView>();

            registrator.Register<IEntityLoader<Guid>, AbsenceRequestLoader>(serviceKey: "SickLeave");
        }
    }
}
