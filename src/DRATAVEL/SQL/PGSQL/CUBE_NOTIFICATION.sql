-- Subscriptions of users to an anchor's attachments (SubscriptionStatus 112, NotificationRecipient 113).
create table CUBE_NOTIFICATION (
    AnchorKey bytea not null,
    UserName varchar(256) not null,
    CreatedTime timestamp not null,
    LastNotified timestamp null,
    primary key (AnchorKey, UserName)
)
