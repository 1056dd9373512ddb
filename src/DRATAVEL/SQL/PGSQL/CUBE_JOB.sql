-- A scheduled job (JobStatus, 109); Disposition stays null until the job is reported.
create table CUBE_JOB (
    JobID serial primary key,
    JobType varchar(64) not null,
    SubjectID integer not null default 0,
    JobParameters text null,
    DueTime timestamp not null,
    CreatedTime timestamp not null,
    Disposition integer null,
    ErrorMessage text null,
    ReportTime timestamp null
)
