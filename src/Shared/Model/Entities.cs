/*
 * The portal's entities, one table each (ActivityLocation is a view over activities and their
 * users). Navigations are virtual so that they load lazily; collections start empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Shared.Model
{
    public class User
    {
        public User()
        {
            Activities = new HashSet<Activity>();
            RoutineAssigns = new HashSet<RoutineAssign>();
            CoachAssigns = new HashSet<CoachAssign>();
            UserAssigns = new HashSet<CoachAssign>();
            Routines = new HashSet<Routine>();
        }

        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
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
        public bool IsCoach { get; set; }
        public bool isEnabled { get; set; }
        public int AccessLevel { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateModified { get; set; }

        public virtual ICollection<Activity> Activities { get; set; }
        public virtual ICollection<RoutineAssign> RoutineAssigns { get; set; }
        /// <summary>The user's coaches.</summary>
        [InverseProperty("User")]
        public virtual ICollection<CoachAssign> CoachAssigns { get; set; }
        /// <summary>A coach's athletes.</summary>
        [InverseProperty("Coach")]
        public virtual ICollection<CoachAssign> UserAssigns { get; set; }
        [InverseProperty("Coach")]
        public virtual ICollection<Routine> Routines { get; set; }
    }

    public class Activity : TableBase
    {
        public Activity()
        {
            BleDatas = new HashSet<BleData>();
        }

        public string UserId { get; set; }
        public int Type { get; set; }
        public string Title { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public int Seconds { get; set; }
        public bool Indoor { get; set; }
        public string GhostId { get; set; }
        public string RoutineItemId { get; set; }
        public double? Lat { get; set; }
        public double? Long { get; set; }
        public bool IsDeleted { get; set; }
        public bool HasBleData { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateModified { get; set; }

        public virtual User User { get; set; }
        public virtual RoutineItem RoutineItem { get; set; }
        public virtual ICollection<BleData> BleDatas { get; set; }
    }

    public class BleData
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
        public DateTime DateCreated { get; set; }

        // Left out of JSON copies (CloneList): it leads back to the activity's own BleDatas.
        [Newtonsoft.Json.JsonIgnore]
        public virtual Activity Activity { get; set; }
    }

    public class Routine
    {
        public Routine()
        {
            RoutineItems = new List<RoutineItem>();
            RoutineAssigns = new HashSet<RoutineAssign>();
        }

        public string Id { get; set; }
        public string CoachId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Category { get; set; }
        public int Difficulty { get; set; }
        public int Duration { get; set; }
        public bool IsReminder { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateModified { get; set; }

        public virtual User Coach { get; set; }
        public virtual ICollection<RoutineItem> RoutineItems { get; set; }
        public virtual ICollection<RoutineAssign> RoutineAssigns { get; set; }
    }

    public class RoutineItem
    {
        public RoutineItem()
        {
            Activities = new HashSet<Activity>();
        }

        public string Id { get; set; }
        public string RoutineId { get; set; }
        public string Instruction { get; set; }
        public string Setting { get; set; }
        public int ActivityType { get; set; }
        public int Order { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateModified { get; set; }

        public virtual Routine Routine { get; set; }
        public virtual ICollection<Activity> Activities { get; set; }
    }

    public class RoutineAssign
    {
        public string Id { get; set; }
        public string RoutineId { get; set; }
        public string UserId { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateModified { get; set; }

        public virtual Routine Routine { get; set; }
        public virtual User User { get; set; }
    }

    public class CoachAssign
    {
        public string Id { get; set; }
        public string CoachId { get; set; }
        public string UserId { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateModified { get; set; }

        [ForeignKey("UserId")]
        public virtual User User { get; set; }
        [ForeignKey("CoachId")]
        public virtual User Coach { get; set; }
    }

    public class PendingUserInvited
    {
        public string Id { get; set; }
        public string CoachId { get; set; }
        public string UserId { get; set; }
        public string UserEmail { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int Status { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateModified { get; set; }
    }

    public class PendingCoachInvited
    {
        public string Id { get; set; }
        public string CoachId { get; set; }
        public string UserId { get; set; }
        public int Status { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateModified { get; set; }
    }

    public class EmailSent
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public string ActivityId { get; set; }
    }

    public class Firmware
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string FirmwareURL { get; set; }
        public bool IsPublished { get; set; }
        public int SourceNumber { get; set; }
        public int TargetNumber { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateModified { get; set; }
    }

    public class ServerLog
    {
        public string Id { get; set; }
        public string Message { get; set; }
        public DateTime DateCreated { get; set; }
    }

    public class PasswordReset
    {
        public string Id { get; set; }
        public string UserId { get; set; }
        public DateTime ExpiryDate { get; set; }
    }

    /// <summary>
    /// One row of the ActivityLocations view: an activity with its user's name.
    /// </summary>
    public class ActivityLocation
    {
        public string Id { get; set; }
        public double? Lat { get; set; }
        public double? Long { get; set; }
        public int Type { get; set; }
        public string UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int Seconds { get; set; }
        public string Title { get; set; }
    }

    /// <summary>
    /// What Delete records, so that the app's sync can learn of the deletion: ObjectId is the
    /// deleted (or unassigned) object, OwnerId the user, routine or coach whose sync must hear of it.
    /// </summary>
    public class DeletedItem
    {
        public string Id { get; set; }
        public string ObjectType { get; set; }
        public string ObjectId { get; set; }
        public string OwnerId { get; set; }
        public DateTime DateModified { get; set; }
    }
}
