/*
 * Defines the domain's enumerations and fixed string sets for accounting, documents, banking,
 * stock, users and devices. Enum members without an initializer take the previous value plus one,
 * starting at zero, so inserting or reordering members renumbers everything after them. Several
 * enums declare alias members that share the value of an earlier member, so their names are
 * interchangeable at runtime. The static classes hold string constants instead, whose text is the
 * value.
 */
namespace Briremex.Api.Domain;

/// <summary>Přístupové právo k jednomu chráněnému celku (firma, modul – pokladna, účetnictví, …).</summary>
public enum AccessLevel { None = 0, Read = 1, Write = 2, Full = 3, Light = Read, Everything = Full }

/// <summary>
/// A field of any of these enums with no initializer holds zero, which is its first member:
/// DoubleEntry here, Monthly for VatPeriod, Draft for DocumentStatus.
/// </summary>
public enum AccountingSystem { DoubleEntry, SingleEntry }
public enum AccountingUnitType { Micro, Small, Large }
public enum AccountType { Asset, Liability, Equity, Revenue, Expense, OffBalance, Closing }
public enum VatPeriod { Monthly, Quarterly }
public enum UserRole
{
    Admin, Accountant, User, Demo, Owner,
    /// <summary>
    /// Only the first five names get distinct values: Admin 0, Accountant 1, User 2, Demo 3, Owner
    /// 4. Every later name is an alias, so Manager equals Admin (0), Dispatcher equals Owner (4)
    /// and Corporate2 equals User (2). A check for UserRole.Manager therefore matches an Admin, and
    /// ToString on 0 may return any of its names.
    /// </summary>
    Superadmin = Admin, SuperAdmin = Admin, Manager = Admin, Corporate = Admin,
    Supervisor = Owner, AccountingManager = Owner, Dispatcher = Owner,
    Corporate2 = User,
}
public enum ApiKeyScope
{
    /// <summary>Jen čtení – GETy.</summary>
    Read,
    /// <summary>Účetnictví/pokladna mimo nastavení.</summary>
    Bookkeeper,
    /// <summary>Plně včetně nastavení.</summary>
    Full,
}
public enum PaymentMethod { Transfer, Cash, Card, Cod, Offset }
public enum AssetClosingKind { Accounting, Tax }
public enum AssetMovementType { Acquisition, Commissioning, TechnicalImprovement, Revaluation, PartialDisposal, Disposal }
public enum AssetStatus { InService, Disposed }

/// <summary>
/// Each constant's text equals its identifier, unlike DeviceRevokeReasons, whose values are
/// lower-case with underscores.
/// </summary>
public static class AuditActions
{
    public const string Added = "Added";
    public const string Modified = "Modified";
    public const string Deleted = "Deleted";
    public const string Lock = "Lock";
    public const string Unlock = "Unlock";
    public const string BulkDelete = "BulkDelete";
    public const string Import = "Import";
    public const string CompanyDelete = "CompanyDelete";
    public const string Disconnect = "Disconnect";
    public const string Export = "Export";
}

public enum CashValuation { EcbDaily, Fifo, WeightedAverage }
public enum ComplaintResolution { Repair, Replacement, Refund, Discount, Rejection }
public enum ComplaintStatus { Received, InProgress, Accepted, Rejected, Resolved }
public enum ControlSeverity { Info, Warning, Error }
public enum DepreciationMethod { Straight, Accelerated }
/// <summary>
/// Values differ from the identifiers. For example, RevokeAll is "revoke_all", so an ordinal
/// comparison against "RevokeAll" does not match.
/// </summary>
public static class DeviceRevokeReasons
{
    public const string User = "user";
    public const string RevokeAll = "revoke_all";
    public const string PasswordChange = "password_change";
    public const string Deactivated = "deactivated";
    public const string TokenReuse = "token_reuse";
    public const string Limit = "limit";
}

public enum DocumentStatus { Draft, Issued, Posted, Paid, Cancelled }
public enum DocumentType
{
    IssuedInvoice, IssuedProforma, IssuedCreditNote, ReceivedInvoice, ReceivedCreditNote,
    CashReceipt,
    CashExpense,
    BankStatement, Internal,
    StockReceipt, StockIssue, StockAdjustment,
    Quote, OrderReceived, OrderIssued, DeliveryNote,
    PaymentOrder,
    Reminder,
    ReceivedProforma,
    ReceivedDeliveryNote,
    /// <summary>
    /// The real members number 0 to 19. Invoice is 0, AdvanceInvoice is 1 and CreditNote is 2, so a
    /// switch cannot list both Invoice and IssuedInvoice as cases. A new member added after
    /// AdvanceInvoice without an initializer would get 2 and collide with IssuedCreditNote.
    /// </summary>
    Invoice = IssuedInvoice,
    CreditNote = IssuedCreditNote,
    AdvanceInvoice = IssuedProforma,
}
public enum CalendarEventKind { Event, Task, Reminder }
public enum ReminderInterestMode { Statutory, FixedDaily, None }
public enum EkasaPaidBy { Cash, Card, MealVoucher, Other }
public enum EkasaRegisterKind { Orp, Vrp }

public static class EmailStatus
{
    public const string Sent = "Sent";
    public const string Failed = "Failed";
}

public enum EmailTargetKind { Document, Reminder }

/// <summary>
/// The two values differ in case ("ECB" against "manual"), so case-sensitive matching needs exactly
/// this text.
/// </summary>
public static class ExchangeRateSource
{
    public const string Ecb = "ECB";
    public const string Manual = "manual";
}

public enum FuelType { Petrol, Diesel, Lpg, Electric, Hybrid }
public enum GoodsListStatus { Open, Invoiced }
public enum InstalmentFrequency { Monthly, Quarterly }
public enum InstalmentKind { Leasing, Loan, Other }
public enum InstalmentPlanStatus { Active, Finished }
public enum InventoryItemState { Pending, Done, Error }
public enum JobOrderLineKind { Labour, Part }
public enum JobOrderStatus { Received, InProgress, WaitingForPart, Completed, Issued, Cancelled }
public enum JournalPeriod { Normal, Opening, Closing }
public enum BankAccountType { Current, Loan, Term, Savings }
public enum BankLineStatus { Unmatched, Matched, Posted }
public enum BankRuleDirection { Any, Incoming, Outgoing }
/// <summary>
/// Any is 0 and the default in BankRuleDirection, but here it is the last member, 6, so an unset
/// field defaults to Message instead.
/// </summary>
public enum BankRuleField { Message, CounterpartyName, CounterpartyIban, VariableSymbol, ConstantSymbol, SpecificSymbol, Any }
public enum BankRuleOperator { Contains, Equals, StartsWith }
public enum BankStatementStatus { Imported, Posted }
public enum LoginTokenPurpose
{
    Register, Login, Invite, RegisterAgreement, RevokedSession,
    /// <summary>
    /// These aliases reuse 0, 1, 2 and 4. PasswordReset therefore equals Invite and SignedOut
    /// equals RevokedSession, and the names cannot be told apart by value.
    /// </summary>
    Registration = Register, Confirm = Login, PasswordReset = Invite, SignedOut = RevokedSession,
}
public enum NotesItemState { Pending, NoContent, Done }
public enum OffsetAgreementStatus { Draft, Posted }
public enum OffsetSide { Receivable, Payable }
public enum PaymentOrderStatus { Draft, Exported, Settled }
public enum PriceLevelKind { Price1, Price2, Price3, MarkupOnPurchase, DiscountFromPrice1 }
public enum ProjectStatus { Open, Closed }
public enum PropertyScope { Partner, Account, Document }
public enum RegistryDeliveryMethod { Post, Email, InPerson, ElectronicMailbox, Other }
public enum RegistryDirection { Incoming, Outgoing, Internal }
public enum RegistryStatus { Open, Resolved, Archived }
public enum RetailPaymentKind { Cash, Card, MealVoucher }
public enum SmallAssetStatus { InUse, Disposed }
public enum StockItemKind { Simple, Service, Set }
public enum StockMovementStatus { Draft, Posted }
public enum StockMovementType { Receipt, Issue, Adjustment }
public enum SzcpSplitType { Percent, Amount, Remainder }
public enum TaxAdvancePeriod { None, Quarterly, Monthly }
public enum TravelExpenseKind { MealAllowance, Fare, Accommodation, Incidental, VehicleCompensation }
public enum TravelOrderStatus { Draft, Approved, Settled }
public enum TravelTransport { CompanyCar, OwnCar, PublicTransport, Plane, Other }
public enum ValuableDirection { In, Out }
public enum VehicleTaxKind { Passenger, Commercial }
