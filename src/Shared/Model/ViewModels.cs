/*
 * Shapes the controllers hand to the app (API*), take from the portal's forms (*UpdateModel) and
 * give to the dashboard (Dashboard*Model). API dates are strings in the controllers' format.
 */
using System;

namespace Shared.Model
{
    public class APIFirmware
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string FirmwareURL { get; set; }
        public bool IsPublished { get; set; }
        public int SourceNumber { get; set; }
        public int TargetNumber { get; set; }
        public string DateCreated { get; set; }
        public string DateModified { get; set; }
    }

    public class APICoach
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string DateCreated { get; set; }
        public string DateModified { get; set; }
    }

    public class APIRoutine
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string Difficulty { get; set; }
        public bool IsReminder { get; set; }
        public string CoachId { get; set; }
        public string DateCreated { get; set; }
        public string DateModified { get; set; }
    }

    public class APIRoutineItem
    {
        public string Id { get; set; }
        public string RoutineId { get; set; }
        public string Instruction { get; set; }
        public string Setting { get; set; }
        public int ActivityType { get; set; }
        public int Order { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string DateCreated { get; set; }
        public string DateModified { get; set; }
    }

    public class APIActivity
    {
        public string Id { get; set; }
        public string UserId { get; set; }
        public int Type { get; set; }
        public string Title { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public int Seconds { get; set; }
        public bool Indoor { get; set; }
        public string GhostId { get; set; }
        public string RoutineItemId { get; set; }
    }

    public class APIBLEData
    {
        public string Id { get; set; }
        public string ActivityId { get; set; }
        public int Seconds { get; set; }
        public double Dist { get; set; }
        public double Lat { get; set; }
        public double Long { get; set; }
        public int BPM { get; set; }
        public int Steps { get; set; }
        public int Cadence { get; set; }
        public double Elevation { get; set; }
        public double MPH { get; set; }
        public double GPSPM { get; set; }
        public double? HRV { get; set; }
        public double? MHRV { get; set; }
        public double Calr { get; set; }
        public double Cals { get; set; }
        public double Elegain { get; set; }
        public double Pace { get; set; }
        public double Score { get; set; }
        public int Signal { get; set; }
        public int SPM { get; set; }
        public string RRI { get; set; }
    }

    public class APIUserCreate
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Gender { get; set; }
        public string Pic { get; set; }
        public DateTime DOB { get; set; }
        public int Height { get; set; }
        public double Weight { get; set; }
        public int MaxHR { get; set; }
        public int RestHR { get; set; }
        public int HRZone1 { get; set; }
        public int HRZone2 { get; set; }
        public int HRZone3 { get; set; }
        public int HRZone4 { get; set; }
        public int HRZone5 { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateModified { get; set; }
    }

    public class APIUser
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Gender { get; set; }
        public string Pic { get; set; }
        public string DOB { get; set; }
        public double Height { get; set; }
        public double Weight { get; set; }
        public double MaxHR { get; set; }
        public double RestHR { get; set; }
        public double HRZone1 { get; set; }
        public double HRZone2 { get; set; }
        public double HRZone3 { get; set; }
        public double HRZone4 { get; set; }
        public double HRZone5 { get; set; }
        public string DateCreated { get; set; }
        public string DateModified { get; set; }
    }

    public class APILoginInput
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class UserUpdateModel
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Gender { get; set; }
        public DateTime DOB { get; set; }
        public int Height { get; set; }
    }

    public class CoachUpdateModel
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
    }

    public class DashboardGraphModel
    {
        public string Key { get; set; }
        public int Value { get; set; }
    }

    public class DashboardMapGraphModel
    {
        public double? Lat { get; set; }
        public double? Long { get; set; }
        public string ActivityType { get; set; }
        public string UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int Seconds { get; set; }
        public string Title { get; set; }
    }
}
