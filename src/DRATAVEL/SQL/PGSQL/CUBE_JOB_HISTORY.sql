-- Each report of a job.
create table CUBE_JOB_HISTORY (
    HistoryID serial primary key,
    JobID integer not null,
    JobType varchar(64) not null,
    SubjectID integer not null,
    Disposition integer not null,
    ErrorMessage text null,
    ReportTime timestamp not null
)
