-- Calls database (settings.calllsDbName): what the reports (PG_Query, PG/V6, PG/NAcalls) read and
-- SetLostCallsCalledBackByAgent writes. The telephony server writes the rows: one per call leg, plus
-- system-event rows (sysevt/evtdetails). Unquoted names, so PostgreSQL folds them to lower case.
CREATE TABLE calls (
    id bigserial PRIMARY KEY,
    "timestamp" timestamp without time zone,
    originatedtimestamp timestamp without time zone,
    message text,
    answeredstate boolean DEFAULT false,
    icdcalllost boolean DEFAULT false,
    nonmemberanswered boolean DEFAULT false,
    calltransfered boolean DEFAULT false,
    callfinalized boolean DEFAULT false,
    callee text,
    calleddev text,
    callingdev text,
    netcalleddev text,
    connecteddev text,
    connecteddevlist text,
    confrenceddevlist text,
    moncrossid text,
    dirzone text,
    talkdur integer DEFAULT 0,
    ringdur integer DEFAULT 0,
    queuedur integer DEFAULT 0,
    holddur integer DEFAULT 0,
    waitdur integer DEFAULT 0,
    cdl text,
    callhistory text,
    prevcallstatus text,
    redirectdest text,
    redirecttype integer DEFAULT 0,
    inctrunk text,
    outtrunk text,
    parentcall bigint,
    localstate text,                -- the devices that rang, per group: 601:201,202;602:301
    forwardstate integer DEFAULT 0,
    callid text,
    calledbackagent text,
    callbacktimestamp timestamp without time zone,
    subjectvecallresult text,
    sysevt text,
    evtdetails text
);

-- Names of numbers (joined by the reports on phone and pbxid), also the agents' own speed dial
-- (PG_Phones): users holds the database ids of the users whose list shows the row.
CREATE TABLE phones (
    id bigserial PRIMARY KEY,
    phone text,
    contact text,
    pbxid text,
    prefix text,
    postfix text,
    ismobile boolean NOT NULL DEFAULT false,
    ispublic boolean NOT NULL DEFAULT false,
    users bigint[]
);
