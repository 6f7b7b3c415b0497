using System.Data.Entity;

namespace Shared.Model
{
    [DbConfigurationType(typeof(MySql.Data.Entity.MySqlEFConfiguration))]
    public class MinoVexEntities : DbContext
    {
        static MinoVexEntities()
        {
            // The schema is created from the SQL file shipped with the portal, not by EF.
            Database.SetInitializer<MinoVexEntities>(null);
        }

        public MinoVexEntities()
            : base("name=MinoVexEntities")
        {
        }

        public virtual DbSet<User> Users { get; set; }
        public virtual DbSet<Activity> Activities { get; set; }
        public virtual DbSet<BleData> BleDatas { get; set; }
        public virtual DbSet<Routine> Routines { get; set; }
        public virtual DbSet<RoutineItem> RoutineItems { get; set; }
        public virtual DbSet<RoutineAssign> RoutineAssigns { get; set; }
        public virtual DbSet<CoachAssign> CoachAssigns { get; set; }
        public virtual DbSet<PendingUserInvited> PendingUserInviteds { get; set; }
        public virtual DbSet<PendingCoachInvited> PendingCoachInviteds { get; set; }
        public virtual DbSet<EmailSent> EmailSents { get; set; }
        public virtual DbSet<Firmware> Firmwares { get; set; }
        public virtual DbSet<ServerLog> ServerLogs { get; set; }
        public virtual DbSet<PasswordReset> PasswordResets { get; set; }
        public virtual DbSet<ActivityLocation> ActivityLocations { get; set; }
        public virtual DbSet<DeletedItem> DeletedItems { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<User>().ToTable("Users");
            modelBuilder.Entity<Activity>().ToTable("Activities");
            modelBuilder.Entity<BleData>().ToTable("BleDatas");
            modelBuilder.Entity<Routine>().ToTable("Routines");
            modelBuilder.Entity<RoutineItem>().ToTable("RoutineItems");
            modelBuilder.Entity<RoutineAssign>().ToTable("RoutineAssigns");
            modelBuilder.Entity<CoachAssign>().ToTable("CoachAssigns");
            modelBuilder.Entity<PendingUserInvited>().ToTable("PendingUserInviteds");
            modelBuilder.Entity<PendingCoachInvited>().ToTable("PendingCoachInviteds");
            modelBuilder.Entity<EmailSent>().ToTable("EmailSents");
            modelBuilder.Entity<Firmware>().ToTable("Firmwares");
            modelBuilder.Entity<ServerLog>().ToTable("ServerLogs");
            modelBuilder.Entity<PasswordReset>().ToTable("PasswordResets");
            modelBuilder.Entity<ActivityLocation>().ToTable("ActivityLocations");
            modelBuilder.Entity<DeletedItem>().ToTable("DeletedItems");
        }
    }
}
