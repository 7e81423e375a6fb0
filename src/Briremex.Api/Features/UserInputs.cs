using Microsoft.EntityFrameworkCore;
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>ข้อมูลสำหรับสร้าง/แก้ไขผู้ใช้ (ผู้ดูแล) — null ในฟิลด์ทางเลือก = ไม่เปลี่ยน</summary>
/// <param name="Email">อีเมลล็อกอิน (ไม่ซ้ำ)</param>
/// <param name="Name">ชื่อแสดง</param>
/// <param name="Role">บทบาท</param>
/// <param name="Password">รหัสผ่านเริ่มต้น</param>
/// <param name="GroupId">กลุ่มที่สังกัด</param>
/// <param name="CompanyIds">บริษัทที่ผูกไว้ — null = คงเดิมตอนแก้</param>
public record UserInput(string Email, string Name, UserRole Role, string Password, Guid? GroupId = null, List<Guid>? CompanyIds = null);

/// <summary>ข้อมูลเปลี่ยนรหัสผ่าน (จาก profile)</summary>
public record PasswordChange(string CurrentPassword, string NewPassword);

/// <summary>ผลเปลี่ยนรหัสผ่าน — Token = JWT ใหม่</summary>
public record PasswordChanged(string Token);
