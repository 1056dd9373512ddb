/*
 * Configuration result combining examinee bindings, capture and requisite lists, last prepare
 * time, a strict flag and an executive object; both lists are marked HtmlHiddenCell.
 */
using System;
using System.Collections.Generic;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Testing.Results
	{

	[ HtmlConverter ("TestResultToHtmlConverter") ]

	public class TestConfigurationResult
		{
		public ExaminationBindings Examinee;

		[ HtmlHiddenCell ]
		public List<TestCaptureResult> Captures;

		public DateTime LastPreparedTime;

		[ HtmlHiddenCell ]
		public List<TestRequisiteResult> Requisites;

		public bool IsStrict;
		public object Executive;
		}
	}
